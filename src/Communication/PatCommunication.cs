using MFTSoftware.Formating;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace MFTSoftware.Communication
{
    /// <summary>
    /// The one serial link to the instrument: snd is the request being built, next_message the
    /// request whose answer is awaited and rcv the last answer accepted.
    /// </summary>
    class PatCommunication
    {
        public static PatCommunication Instance { get; } = new PatCommunication();

        public ReadMsg snd;
        public Packet next_message;
        public Packet rcv;

        private SerialPort port;

        public static string[] scanPorts()
        {
            return SerialPort.GetPortNames();
        }

        public bool openPort(string portName)
        {
            try
            {
                port = new SerialPort(portName, 115200);
                // sndWithRcv waits up to a second for each byte of an answer.
                port.ReadTimeout = 1000;
                port.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool closePort()
        {
            try
            {
                port.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsPortOpen()
        {
            return port != null && port.IsOpen;
        }

        /// <summary>
        /// Writes the frame and reads one answer up to its LF; null when none comes in time.
        /// </summary>
        public byte[] sndWithRcv(byte[] message)
        {
            port.DiscardInBuffer();
            port.Write(message, 0, message.Length);
            List<byte> answer = new List<byte>();
            try
            {
                do
                {
                    answer.Add((byte)port.ReadByte());
                } while (answer[answer.Count - 1] != '\n');
            }
            catch (TimeoutException)
            {
                return null;
            }
            return answer.ToArray();
        }

        /// <summary>
        /// Accepts a well-formed answer to next_message as rcv.
        /// </summary>
        public bool DataReceived(byte[] message)
        {
            Packet answer = Packet.FromBytes(message);
            if (answer == null || answer.function != Packet.READ_REPLY || !answer.Answers(next_message))
                return false;
            rcv = answer;
            return true;
        }
    }
}
