using MFTSoftware.Json;

namespace MFTSoftware.Documents
{
    /// <summary>
    /// A document that records are written into one after another.
    /// </summary>
    internal interface IDocument
    {
        void Open();
        void setColumnRow(char column, int row);
        void CreateOneRecord(MFT_JsonRecord.MFT_RecordForExcel record);
        void Save(string path);
    }
}
