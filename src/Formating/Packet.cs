using MFTSoftware.DataConversions;
using System;
using System.Text;

namespace MFTSoftware.Formating
{
    /// <summary>
    /// One frame of the instrument's protocol. A frame is ':' followed by its bytes as ASCII hex,
    /// two characters a byte, and ends with CR LF:
    ///   function  1 byte   READ (0x01) in a request, READ_REPLY (0x81) in the answer
    ///   address   4 bytes  as given to createRead (little-endian)
    ///   type      2 bytes  DataType code, little-endian
    ///   count     2 bytes  number of items, little-endian
    ///   data      count items of the type's size, in the answer only
    ///   check     1 byte   two's complement of the sum of all bytes before it
    /// </summary>
    public class Packet
    {
        public enum DataType
        {
            RAW = 0,
            TotalRecNum = 6
        }

        public const byte READ = 0x01;
        public const byte READ_REPLY = 0x81;

        public byte function;
        public byte[] address;
        public DataType type;
        public int count;
        /// <summary>
        /// The data as they came, in ASCII hex.
        /// </summary>
        public byte[] data = new byte[0];

        /// <summary>
        /// The field type that converts the data, null for RAW.
        /// </summary>
        private static IfType GetFieldType(DataType type)
        {
            return type == DataType.TotalRecNum ? new DataTotalRecNum() : null;
        }

        /// <summary>
        /// Length of one item in ASCII characters: a RAW item is one byte.
        /// </summary>
        private static int GetItemLength(DataType type)
        {
            IfType field = GetFieldType(type);
            return field == null ? 2 : field.getFieldLength();
        }

        public byte[] GetBytes()
        {
            // The last byte is left for the check byte.
            byte[] body = new byte[10 + data.Length / 2];
            body[0] = function;
            Array.Copy(address, 0, body, 1, 4);
            Array.Copy(BitConverter.GetBytes((ushort)type), 0, body, 5, 2);
            Array.Copy(BitConverter.GetBytes((ushort)count), 0, body, 7, 2);
            Array.Copy(AsciiByteToHexNibble(data), 0, body, 9, data.Length / 2);
            for (int i = 0; i < body.Length - 1; i++)
                body[body.Length - 1] -= body[i];
            return Encoding.ASCII.GetBytes(":" + Encoding.ASCII.GetString(HexNibbleToAsciiByte(body)) + "\r\n");
        }

        /// <summary>
        /// Reads a frame; null when it is not a whole frame, its hex is broken, its check byte is
        /// wrong or its data do not fill count items.
        /// </summary>
        public static Packet FromBytes(byte[] frame)
        {
            string text = Encoding.ASCII.GetString(frame);
            if (!text.StartsWith(":") || !text.EndsWith("\r\n") || text.Length % 2 != 1 || text.Length < 23)
                return null;
            byte[] body;
            try
            {
                body = AsciiByteToHexNibble(Encoding.ASCII.GetBytes(text.Substring(1, text.Length - 3)));
            }
            catch (Exception)
            {
                return null;
            }
            byte sum = 0;
            foreach (byte b in body)
                sum += b;
            Packet packet = new Packet();
            packet.function = body[0];
            packet.address = new byte[4];
            Array.Copy(body, 1, packet.address, 0, 4);
            packet.type = (DataType)BitConverter.ToUInt16(body, 5);
            packet.count = BitConverter.ToUInt16(body, 7);
            packet.data = Encoding.ASCII.GetBytes(text.Substring(19, text.Length - 23));
            if (sum != 0 || packet.data.Length != packet.count * GetItemLength(packet.type))
                return null;
            return packet;
        }

        /// <summary>
        /// True when this frame carries the same address, type and count as the request.
        /// </summary>
        public bool Answers(Packet request)
        {
            return BitConverter.ToInt32(address, 0) == BitConverter.ToInt32(request.address, 0)
                && type == request.type && count == request.count;
        }

        /// <summary>
        /// The bytes for RAW, the field type's value otherwise.
        /// </summary>
        public object GetRealData()
        {
            IfType field = GetFieldType(type);
            return field == null ? AsciiByteToHexNibble(data) : field.getRealData(data);
        }

        /// <summary>
        /// The hex text for RAW, the field type's text otherwise.
        /// </summary>
        public string GetRealDataToString()
        {
            IfType field = GetFieldType(type);
            return field == null ? Encoding.ASCII.GetString(data) : field.ToStringRealData(data);
        }

        /// <summary>
        /// Each byte as two ASCII hex characters: 0x2C 0x01 gives "2C01".
        /// </summary>
        public static byte[] HexNibbleToAsciiByte(byte[] bytes)
        {
            return Encoding.ASCII.GetBytes(BitConverter.ToString(bytes).Replace("-", ""));
        }

        /// <summary>
        /// Two ASCII hex characters a byte: "2C01" gives 0x2C 0x01. Text that is not hex throws.
        /// </summary>
        public static byte[] AsciiByteToHexNibble(byte[] ascii)
        {
            byte[] bytes = new byte[ascii.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(Encoding.ASCII.GetString(ascii, i * 2, 2), 16);
            return bytes;
        }
    }
}
