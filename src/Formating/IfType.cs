namespace MFTSoftware.Formating
{
    /// <summary>
    /// A field type of the instrument's protocol: its data travel as ASCII hex text, and the
    /// implementation turns that text into the value and back, and checks what a user types.
    /// </summary>
    public interface IfType
    {
        int getFieldLength();
        object getRealData(byte[] data);
        byte[] setFieldData(string strData);
        byte[] setFieldType();
        string ToStringRealData(byte[] data);
        bool checkStringPattern(string text);
        bool checkMinMax(string input, string min, string max);
    }
}
