// Stand-in for the test instrument: answers MFTSoftware's read frames (Packet in src/Formating)
// from a memory image, on standard input and output, so that socat can put it behind a serial
// line. The image is a text file named on the command line: one "address hexbytes" a line, e.g.
// "0x1000 2C01"; '#' starts a comment. Bytes that the image does not set read as 0xFF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Instrument
{
    class Program
    {
        static void Main(string[] args)
        {
            Dictionary<int, byte> memory = new Dictionary<int, byte>();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                string[] parts = line.Split('#')[0].Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                int address = Convert.ToInt32(parts[0].Replace("0x", ""), 16);
                string hex = parts[1].Replace(" ", "").Replace("\t", "");
                for (int i = 0; i < hex.Length / 2; i++)
                    memory[address + i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            StringBuilder frame = new StringBuilder();
            int c;
            while ((c = input.ReadByte()) >= 0)
            {
                if (c == ':')
                    frame.Clear();
                frame.Append((char)c);
                if (c != '\n')
                    continue;
                byte[] answer = Answer(frame.ToString().Trim(), memory);
                if (answer != null)
                {
                    output.Write(answer, 0, answer.Length);
                    output.Flush();
                }
            }
        }

        /// <summary>
        /// The answer to a read request, or null for anything else. A request is function 0x01,
        /// a 4-byte address, a 2-byte type and a 2-byte count, all little-endian, and a check byte
        /// that makes the bytes sum to 0; the answer is function 0x81 with the same fields, then
        /// the items read (type 6 items are 2 bytes, others 1) and its own check byte.
        /// </summary>
        static byte[] Answer(string request, Dictionary<int, byte> memory)
        {
            if (request.Length != 21 || request[0] != ':')
                return null;
            List<byte> body = new List<byte>();
            try
            {
                for (int i = 1; i < request.Length; i += 2)
                    body.Add(Convert.ToByte(request.Substring(i, 2), 16));
            }
            catch (Exception)
            {
                return null;
            }
            byte sum = 0;
            foreach (byte b in body)
                sum += b;
            if (sum != 0 || body[0] != 0x01)
                return null;
            int address = BitConverter.ToInt32(body.ToArray(), 1);
            int length = BitConverter.ToUInt16(body.ToArray(), 7) * (BitConverter.ToUInt16(body.ToArray(), 5) == 6 ? 2 : 1);
            body[0] = 0x81;
            body.RemoveAt(body.Count - 1);
            for (int i = 0; i < length; i++)
            {
                byte value;
                body.Add(memory.TryGetValue(address + i, out value) ? value : (byte)0xFF);
            }
            byte check = 0;
            foreach (byte b in body)
                check -= b;
            body.Add(check);
            return Encoding.ASCII.GetBytes(":" + BitConverter.ToString(body.ToArray()).Replace("-", "") + "\r\n");
        }
    }
}
