/*
 * Decodes a bit-packed test record into labelled text values and projects them into CSV, Excel and
 * JSON-log shapes. A PatRecord describes the record as structures of typed sections with bit
 * lengths. Set_positions turns those lengths into running bit offsets, and Set_Values then decodes
 * each used section at its offset, so the positions must be set first. Check_Valid,
 * Check_ValidateOn, Check_PassFail and Set_Color rewrite values and highlight flags in place.
 * getCsvString, getExcelString and getJsonMeasurement then match sections by label in the order
 * lists the PatRecord supplies.
 */
using MFTSoftware.RecordTypes;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;


namespace MFTSoftware.Json
{
    class JsonRecord
    {
        public JsonRecord() { }

        /// <summary>
        /// The culture's list separator, such as "," under en-US or ";" under many European
        /// cultures, so CSV delimiters follow the machine's regional settings.
        /// </summary>
        private string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        public PatRecord pat_record { get; set; }

        /// <summary>
        /// Checks that the layout covers the record exactly. record.length counts bytes, so the
        /// section bit lengths across all structures must sum to length*8; a length of 4 needs
        /// sections totalling 32 bits.
        /// </summary>
        public bool Check_Json()
        {
            int structures_length = 0;
            foreach (Structure structure in pat_record.record.structures)
                foreach(Section section in structure.section)
                {
                    structures_length += section.bit_length;
                }
            if (((pat_record.record.length)*8) == structures_length)
                return true;
            return false;
        }
        /// <summary>
        /// Within each structure, once a TEST_RES section reads "FAIL", every MEAS_VAL_11,
        /// MEAS_VAL_13, TEST_RES and CABLE_VAL section of that structure is flagged red, and the
        /// scan moves on to the next structure. Flags are cleared only as the scan passes each
        /// section, so sections after the FAIL one keep their earlier flag unless they are one of
        /// those four types.
        /// </summary>
        public void Set_Color()
        {
            foreach (Structure structure in pat_record.record.structures)
            {
                foreach (Section section in structure.section)
                {
                    section.red_color = false;
                    if ((section.type == FactoryRecordType.DataRecType.TEST_RES) && (section.value == "FAIL"))
                    {
                        foreach (Section section_ in structure.section)
                        {
                            if ((section_.type == FactoryRecordType.DataRecType.MEAS_VAL_11)
                                || (section_.type == FactoryRecordType.DataRecType.MEAS_VAL_13)
                                || (section_.type == FactoryRecordType.DataRecType.TEST_RES)
                                || (section_.type == FactoryRecordType.DataRecType.CABLE_VAL))
                                section_.red_color = true;
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// When a structure's VALID section reads exactly "False", as bool.ToString produces, every
        /// other section in that structure is blanked, so its measurements export as empty. VALID
        /// sections keep their value.
        /// </summary>
        public void Check_Valid()
        {
            foreach (Structure structure in pat_record.record.structures)
            {
                foreach (Section section in structure.section)
                {
                    if ((section.type == FactoryRecordType.DataRecType.VALID) && (section.value == "False"))
                    {
                        foreach (Section section_ in structure.section)
                        {
                            if (section_.type != FactoryRecordType.DataRecType.VALID)
                                section_.value = "";
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// "PASS" becomes "Yes" and any other non-empty text becomes "No". An empty TEST_RES, such
        /// as one blanked by Check_Valid, ends the scan of that structure. A second call would see
        /// "Yes" and turn it into "No", so run this once per decoded record.
        /// </summary>
        public void Check_PassFail()
        {
            foreach (Structure structure in pat_record.record.structures)
            {
                foreach (Section section in structure.section)
                {
                    if (section.type == FactoryRecordType.DataRecType.TEST_RES)
                    {
                        if (section.value == "")
                            break;
                        if (section.value == "PASS")
                            section.value = "Yes";
                        else
                            section.value = "No";
                    }

                }
            }
        }
        /// <summary>
        /// Works like Check_Valid, but only the VALID section whose label equals the structure's
        /// validate_on decides. Structures whose validate_on is empty are skipped.
        /// </summary>
        public void Check_ValidateOn()
        {
            foreach (Structure structure in pat_record.record.structures)
            {
                if (structure.validate_on !="")
                { 
                    foreach(Section section in structure.section)
                    {
                        if ((section.label == structure.validate_on )&& (section.type == FactoryRecordType.DataRecType.VALID) && (section.value == "False"))
                        {
                            foreach (Section section_ in structure.section)
                            {
                                if (section_.type != FactoryRecordType.DataRecType.VALID)
                                    section_.value = "";
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Offsets run on across structure boundaries, so position_in_structure is the bit offset
        /// within the whole record: sections of 8, 16 and 4 bits get 0, 8 and 24. Returns false if
        /// walking the layout throws, for example when a list is null.
        /// </summary>
        public bool Set_positions()
        {
            int position = 0;
            try
            {
                foreach (Structure structure in pat_record.record.structures)
                {
                    foreach (Section section in structure.section)
                    {
                        section.position_in_structure = position;
                        position += section.bit_length;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        public void Set_Values(byte[] rawBytes)
        {
            // BitArray numbers its bits from the least significant bit of the first byte, and the
            // offsets from Set_positions index into that numbering.
            BitArray myBA = new BitArray(rawBytes);
            foreach (Structure structure in pat_record.record.structures)
            {
                foreach (Section section in structure.section)
                {
                    // Unused sections are not decoded and keep whatever value they already hold.
                    if (section.used)
                        section.value = FactoryRecordType.Interpret(section.type, myBA, section.position_in_structure, section.min, section.max);
                }
            }
        }
        /// <summary>
        /// Writes one value plus a separator for each csv_order label, taking the first section
        /// with that label in layout order. The line ends with a separator, and a label that
        /// matches nothing adds no field, which shifts the later columns.
        /// </summary>
        public string getCsvString()
        {
            string rez = "";
            bool break_flag = false;
            foreach (CsvOrder order in pat_record.csv_order)
            {
                foreach (Structure structure in pat_record.record.structures)
                {
                    foreach (Section section in structure.section)
                    {
                        if (order.label == section.label)
                        {
                            rez += section.value + separator;
                            break_flag = true;
                            break;
                        }
                    }
                    if (break_flag)
                    {
                        break_flag = false;
                        break;
                    }
                }
            }
            return rez;
        }
        public Measurement getJsonMeasurement()
        {
            Measurement rez = new Measurement();
            bool break_flag = false;
            foreach (JsonOrder order in pat_record.json_order)
            {
                foreach (Structure structure in pat_record.record.structures)
                {
                    // A "HEADER" label is served by the first structure with an empty validate_on.
                    // That structure's record number, device type, overall result and date fill
                    // the header fields.
                    if ((order.label == "HEADER") && (structure.validate_on == ""))
                    {
                        foreach (Section section in structure.section)
                        {
                            switch (section.type)
                            {
                                case FactoryRecordType.DataRecType.REC_NUM: rez.record_num = section.value; break;
                                case FactoryRecordType.DataRecType.DUT_TYPE: rez.device_class = section.value; break;
                                case FactoryRecordType.DataRecType.TEST_RES: rez.overall_result = section.value; break;
                                case FactoryRecordType.DataRecType.DATE: rez.date = section.value; break;
                                default: break;
                            }
                        }
                        break_flag = false;
                        break;
                    }
                    // A structure belongs to a test when its validate_on, minus " Test Valid",
                    // equals the order label. For example, "T[1] Test Valid" matches the label
                    // "T[1]" and gives the step name "T".
                    if (structure.validate_on.Replace(" Test Valid", "") == order.label)
                    {
                        break_flag = true;
                        TestStep step = new TestStep();
                        step.name = order.label.Replace("[1]", "").Replace("[2]", "");
                        foreach (Section section in structure.section)
                        {
                            switch (section.type)
                            {

                                case FactoryRecordType.DataRecType.MEAS_VAL:
                                case FactoryRecordType.DataRecType.CABLE_VAL:
                                case FactoryRecordType.DataRecType.MEAS_VAL_11:
                                case FactoryRecordType.DataRecType.MEAS_VAL_13:
                                    step.value = section.value; break;
                                case FactoryRecordType.DataRecType.GUI: step.unit = section.value; break;
                                case FactoryRecordType.DataRecType.RISO_VOL:
                                case FactoryRecordType.DataRecType.RCD_TEST:
                                    step.param = section.value; break;

                                case FactoryRecordType.DataRecType.TEST_RES: step.result = section.value; break;

                                default: break;
                            }
                        }
                        // A step whose TEST_RES was blanked to "" is dropped. A structure without
                        // a TEST_RES section keeps the "NOT_USED" default, so its step is still
                        // added.
                        if (step.result != "")
                            rez.test_steps.Add(step);
                    }
                    else
                    if ((order.label == "VISUAL") || (order.label == "FUNCTIONAL"))
                    {
                        break_flag = true;
                        TestStep step = new TestStep();
                        step.name = order.label;

                        rez.test_steps.Add(step);
                    }
                    // After a match the structure scan stops, so each order label contributes at
                    // most once.
                    if (break_flag)
                    {
                        break_flag = false;
                        break;
                    }
                }
            }
            return rez;
        }
        public RecordForExcel getExcelString()
        {
            RecordForExcel rez = default(RecordForExcel);
            // The array is as long as excel_order and i advances for every label, matched or not.
            // An unmatched label therefore leaves a default entry with null text and no highlight,
            // and later cells stay in their positions.
            rez.section = new ExcelSection[pat_record.excel_order.Count];
            bool break_flag = false;
            int i = 0;
            foreach (ExcelOrder order in pat_record.excel_order)
            {
                foreach (Structure structure in pat_record.record.structures)
                {
                    foreach (Section section in structure.section)
                    {
                        if (order.label == section.label)
                        {
                            rez.section[i].label = section.label;
                            rez.section[i].value = section.value;
                            rez.section[i].red_color = section.red_color;
                            break_flag = true;
                            break;
                        }
                    }
                    if (break_flag)
                    {
                        break_flag = false;
                        break;
                    }
                }
                i++;
            }
            return rez;
        }
    }


    /// <summary>
    /// One field of the record. position_in_structure, value and red_color are set by JsonRecord's
    /// methods; the other members describe the field.
    /// </summary>
    public class Section
    {
        public string label { get; set; }
        public int bit_length { get; set; }
        public FactoryRecordType.DataRecType type { get; set; }
        public string min { get; set; }
        public string max { get; set; }

        public bool used { get; set; }
        public int position_in_structure { get; set; }
        public string value { get; set; }
        public bool red_color { get; set; }
    }
    public class Record
    {
        public int length { get; set; }
        public string first_address { get; set; }
        public string total_rec_num_address { get; set; }
        public List<Structure> structures { get; set; }
    }
    public class Structure
    {
        public List<Section> section { get; set; }
        /// <summary>
        /// The label of the VALID section that governs this structure. An empty string marks the
        /// header structure for getJsonMeasurement and makes Check_ValidateOn skip the structure.
        /// </summary>
        public string validate_on { get; set; }
    }
    public class PatRecord
    {
        public string file_name { get; set; }
        public string file_version { get; set; }
        public Record record { get; set; }
        public List<CsvOrder> csv_order { get; set; }
        public List<ExcelOrder> excel_order { get; set; }
        public List<JsonOrder> json_order { get; set; }
    }

    public class CsvOrder
    {
        public string label { get; set; }
    }
    public class ExcelOrder
    {
        public string label { get; set; }
    }
    public class JsonOrder
    {
        public string label { get; set; }
    }
    

    public struct RecordForExcel
    {
        public ExcelSection[] section { get; set; }
    }
    public struct ExcelSection
    {
        public string label { get; set; }
        public string value { get; set; }
        public bool red_color { get; set; }
    }
}
