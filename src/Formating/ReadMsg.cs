namespace MFTSoftware.Formating
{
    /// <summary>
    /// A read request: count items of type from address.
    /// </summary>
    class ReadMsg : Packet
    {
        public Packet createRead(byte[] address, DataType type, int count)
        {
            this.function = READ;
            this.address = address;
            this.type = type;
            this.count = count;
            return this;
        }
    }
}
