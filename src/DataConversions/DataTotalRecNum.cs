/*
 * Converts a total-record-count field between packet bytes and a 16-bit unsigned number, and
 * checks user text for it. getRealData and setFieldData both go through BitConverter in the
 * machine's byte order and through the Packet nibble helpers, so on the same platform each reads
 * back what the other writes.
 */
using MFTSoftware.Formating;
using System;

namespace MFTSoftware.DataConversions
{
    class DataTotalRecNum : IfType
    {
        #region Poredjenje

        int len = 2;

        public int getFieldLength()
        {
            // With len 2 this returns 4, twice the two bytes of a UInt16.
            return len * 2;
        }


        public object getRealData(byte[] data)
        {
            return BitConverter.ToUInt16(Packet.AsciiByteToHexNibble(data), 0);
        }




        public byte[] setFieldData(string strData)
        {
            return Packet.HexNibbleToAsciiByte(BitConverter.GetBytes(Convert.ToUInt16(strData)));
        }

        public byte[] setFieldType()
        {
            return Packet.HexNibbleToAsciiByte(BitConverter.GetBytes((short)Packet.DataType.TotalRecNum));
        }




        public string ToStringRealData(byte[] data)
        {
            return getRealData(data).ToString();
        }




        public bool checkStringPattern(string text)
        {
            if (text == null || text == "")
            {
                return false;
            }
            // Accepts digits with an optional leading plus and nothing else, so "-1", "1.0" and "
            // 5" fail. Size is not checked here, so "70000" passes; only checkMinMax rejects it.
            string pattern = "^([+]?)\\d+$"; // +0001
            return System.Text.RegularExpressions.Regex.Match(text, pattern).Success;
        }


        public bool checkMinMax(String input, String min, String max)
        {
            // Two empty bounds mean no limit. If only one bound is empty, converting it throws and
            // the method returns false, as it does for non-numeric text or values outside
            // 0..65535. Otherwise the range is inclusive: input "10" with min "1" and max "10"
            // gives true.
            if (min == "" && max == "")
            {
                return true;
            }

            UInt16 imput;
            UInt16 imin;
            UInt16 imax;
            try
            {
                imput = Convert.ToUInt16(input);
                imin = Convert.ToUInt16(min);
                imax = Convert.ToUInt16(max);
            }
            catch (Exception)
            {

                return false;
            }

            if (imin <= imput
                && imput <= imax)
            {
                return true;
            }

            return false;

        }
        #endregion
    }
}
