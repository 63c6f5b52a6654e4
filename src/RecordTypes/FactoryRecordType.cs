using System;
using System.Collections;
using System.Collections.Generic;

namespace MFTSoftware.RecordTypes
{
    /// <summary>
    /// Turns one field of a stored record into text. Each type has one fixed width in bits and is
    /// read little-endian: bit i of the field is bit (position + i) of the record, counted as
    /// BitArray counts them, from the least significant bit of byte 0.
    /// </summary>
    public static class FactoryRecordType
    {
        public enum DataRecType
        {
            DNU,
            TEST_RES,
            VALID,
            MEAS_VAL,
            MEAS_VAL_11,
            MEAS_VAL_13,
            CABLE_VAL,
            REC_NUM,
            DUT_TYPE,
            BYTE_VAL,
            DATE,
            TIME,
            GUI,
            RISO_VOL,
            RCD_TEST,
            MFT_FUNCTION,
            MFT_EVAL,
            MFT_FUSE_TYPE,
            MFT_RPE_SUBFUNCTION,
            MFT_CONT_SUBFUNCTION,
            MFT_LINE_SUBFUNCTION,
            MFT_LOOP_SUBFUNCTION,
            MFT_RCD_SUBFUNCTION
        }

        /// <summary>
        /// The coded types: the text of each code, by code.
        /// </summary>
        private static readonly Dictionary<DataRecType, string[]> names = new Dictionary<DataRecType, string[]>
        {
            { DataRecType.TEST_RES, new[] { "FAIL", "PASS" } },
            { DataRecType.VALID, new[] { "False", "True" } },
            { DataRecType.GUI, new[] { "", "mOhm", "Ohm", "kOhm", "MOhm", "mA", "A", "V", "ms", "s", "Hz" } },
            { DataRecType.RISO_VOL, new[] { "", "50 V", "100 V", "250 V", "500 V", "1000 V" } },
            { DataRecType.RCD_TEST, new[] { "", "x1/2", "x1", "x5", "RAMP" } },
            { DataRecType.MFT_EVAL, new[] { "NOTVALID", "VALID", "VALIDNOK", "VALIDOK" } },
            { DataRecType.MFT_FUSE_TYPE, new[] { "off", "custom", "gG", "B", "C" } },
            { DataRecType.MFT_RPE_SUBFUNCTION, new[] { "", "R PE" } },
            { DataRecType.MFT_CONT_SUBFUNCTION, new[] { "", "R LOW", "R CONT" } },
            { DataRecType.MFT_LINE_SUBFUNCTION, new[] { "", "Z LINE" } },
            { DataRecType.MFT_LOOP_SUBFUNCTION, new[] { "", "Z LOOP" } },
            { DataRecType.MFT_RCD_SUBFUNCTION, new[] { "", "AUTO" } }
        };

        /// <summary>
        /// MFT_FUNCTION names, from code 0x7F on.
        /// </summary>
        private static readonly string[] functions = { "R PE", "CONTINUITY", "R ISO", "LINE", "LOOP", "RCD", "VOLTAGE" };

        private static int Width(DataRecType type)
        {
            switch (type)
            {
                case DataRecType.DNU: return 0;
                case DataRecType.TEST_RES:
                case DataRecType.VALID: return 1;
                case DataRecType.MEAS_VAL_11: return 11;
                case DataRecType.MEAS_VAL_13: return 13;
                case DataRecType.MEAS_VAL:
                case DataRecType.REC_NUM: return 16;
                case DataRecType.DATE:
                case DataRecType.TIME: return 24;
                default: return 8;
            }
        }

        /// <summary>
        /// A field of an MFT record, bytePosition bytes from its start.
        /// </summary>
        public static string Interpret(DataRecType type, byte[] data, int bytePosition, string min, string max)
        {
            return Interpret(type, new BitArray(data), bytePosition * 8, min, max);
        }

        /// <summary>
        /// Coded types give their code's text, and a code without one gives the number. DATE is
        /// day, month and year from 2000, TIME hour, minute and second, a byte each. The other types
        /// are numbers; one below min or above max gives "&lt;min" or "&gt;max", and an empty or
        /// missing bound is not checked.
        /// </summary>
        public static string Interpret(DataRecType type, BitArray bits, int bitPosition, string min, string max)
        {
            int value = 0;
            for (int i = 0; i < Width(type); i++)
            {
                if (bits[bitPosition + i])
                    value |= 1 << i;
            }
            string[] list;
            switch (type)
            {
                case DataRecType.DNU:
                    return "";
                case DataRecType.DATE:
                    return string.Format("{0:00}.{1:00}.{2}", value & 0xFF, (value >> 8) & 0xFF, 2000 + (value >> 16));
                case DataRecType.TIME:
                    return string.Format("{0:00}:{1:00}:{2:00}", value & 0xFF, (value >> 8) & 0xFF, value >> 16);
                case DataRecType.MFT_FUNCTION:
                    return value >= 0x7F && value - 0x7F < functions.Length ? functions[value - 0x7F] : value.ToString();
            }
            if (names.TryGetValue(type, out list))
                return value < list.Length ? list[value] : value.ToString();
            if (!string.IsNullOrEmpty(min) && value < Convert.ToInt32(min))
                return "<" + min;
            if (!string.IsNullOrEmpty(max) && value > Convert.ToInt32(max))
                return ">" + max;
            return value.ToString();
        }
    }
}
