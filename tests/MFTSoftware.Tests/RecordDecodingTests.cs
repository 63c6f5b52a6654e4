/*
 * Checks record decoding in three ways. The first downloads every record through the instrument
 * fixture, checks the decoded header and test fields and the CSV lines, then saves those lines
 * with CsvLog and reads the file back. The second loads data/bitrecord.json into a JsonRecord,
 * fills it from a fixed byte array, and runs Set_Color, Check_Valid and Check_PassFail in that
 * order, checking after each step because each one rewrites section values; it then checks the
 * CSV, Excel and measurement exports. The third calls FactoryRecordType.Interpret directly on a
 * short byte array.
 */
using MFTSoftware.Csv;
using MFTSoftware.Json;
using MFTSoftware.RecordTypes;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MFTSoftware.Tests
{
    [Collection("Instrument")]
    public class RecordDecodingTests
    {
        private readonly InstrumentLine line;

        public RecordDecodingTests(InstrumentLine line)
        {
            this.line = line;
        }

        internal static JsonRecord DecodeBitRecord()
        {
            // The file is read on every call, so each test gets its own script object to change.
            JsonRecord script = JsonConvert.DeserializeObject<JsonRecord>(File.ReadAllText("data/bitrecord.json"));
            // Check_Json and Set_positions must both succeed before Set_Values can place the
            // bytes.
            Assert.True(script.Check_Json());
            Assert.True(script.Set_positions());
            script.Set_Values(new byte[] { 0x07, 0x00, 0x01, 0x0E, 0x0C, 0x1A, 0x01, 0x71, 0x57, 0x00, 0x22, 0x4E, 0x02 });
            return script;
        }

        private static string[] Texts(IEnumerable<MFT_JsonRecord.MFT_ExcelRow> rows)
        {
            // Joining name and value lets one assert check both the order and the content of the
            // rows.
            return rows.Select(row => row.name + "=" + row.value).ToArray();
        }

        [Fact]
        public void DownloadDecodesEachKindAndWritesTheCsvLog()
        {
            string[] csv;
            List<MFT_JsonRecord.MFT_RecordForExcel> records = line.Download(out csv);
            Assert.Equal(11, records.Count);

            MFT_JsonRecord.MFT_RecordForExcel lineOff = records[0];
            Assert.Equal(new[] { "Date=14.12.2026", "Time=10:30:01", "Record=1", "Object=1", "Block=2", "Fuse=3", "Document=101", "LINE=130", "Z LINE=1" }, Texts(lineOff.header.results));
            // Index 8 is the ninth header row, "Z LINE=1" above.
            Assert.Equal("VALIDOK", lineOff.header.results[8].evaluation);
            Assert.Equal("Z LINE", lineOff.test_result.name);
            Assert.Equal(new[] { "Type=off" }, Texts(lineOff.test_result.parametars));
            Assert.Equal(new[] { "Z=45", "Ipsc=512" }, Texts(lineOff.test_result.results));

            MFT_JsonRecord.MFT_RecordForExcel riso = records[1];
            // In the R ISO record the ninth header row has an empty name, so header rows depend on
            // the kind of test.
            Assert.Equal("", riso.header.results[8].name);
            Assert.Equal("R ISO", riso.test_result.name);
            Assert.Equal(new[] { "Voltage=500", "Limit=1" }, Texts(riso.test_result.parametars));
            Assert.Equal(new[] { "Riso=999", "Um=523" }, Texts(riso.test_result.results));

            MFT_JsonRecord.MFT_RecordForExcel loopCustom = records[4];
            Assert.Equal(new[] { "Type=custom", "Limit=3" }, Texts(loopCustom.test_result.parametars));

            MFT_JsonRecord.MFT_RecordForExcel rlow = records[2];
            Assert.Equal("VALIDNOK", rlow.test_result.results[0].evaluation);
            // Each CSV line starts with "Record: " and holds "name:value;  " pairs. The R LOW line
            // carries the "CONTINUITY:R LOW" group label, while the R ISO line below has only the
            // test name.
            Assert.Equal("Record: Date:14.12.2026;  Time:10:30:03;  Record:3;  Object:1;  Block:2;  Fuse:3;  Document:103;  CONTINUITY:R LOW; R:5;  R+:5;  R-:6;  Zero:0;  ", csv[2]);
            Assert.Equal("Record: Date:14.12.2026;  Time:10:30:02;  Record:2;  Object:1;  Block:2;  Fuse:3;  Document:102;  R ISO; Riso:999;  Um:523;  ", csv[1]);

            string file = new CsvLog().SaveMft(csv);
            // SaveMft returns the written path, which lies under CsvLog.root joined with
            // CsvLog.path.
            Assert.Equal(Path.Combine(CsvLog.root, CsvLog.path), Path.GetDirectoryName(file));
            // The file holds one line for each record, in download order.
            Assert.Equal(csv, File.ReadAllLines(file));
        }

        [Fact]
        public void BitRecordRules()
        {
            JsonRecord script = DecodeBitRecord();
            script.Set_Color();
            Section[] earth = script.pat_record.record.structures[1].section.ToArray();
            // After Set_Color, only the second and third Earth sections are marked red.
            Assert.Equal(new[] { false, true, true, false, false }, earth.Select(s => s.red_color).ToArray());
            Assert.Equal("Ohm", earth[3].value);

            script.Check_Valid();
            // Check_Valid writes "False" into the first section of structure 2 and blanks its
            // other sections, while the Earth value 1500 is kept.
            Assert.Equal(new[] { "False", "", "", "", "" }, script.pat_record.record.structures[2].section.Select(s => s.value).ToArray());
            Assert.Equal("1500", earth[2].value);

            script.Check_PassFail();
            Assert.Equal("Yes", script.pat_record.record.structures[0].section[3].value);
            // Check_PassFail fills the pass/fail texts: "Yes" for the record and "No" for Earth.
            Assert.Equal("No", earth[1].value);
            Assert.Equal("", script.pat_record.record.structures[2].section[1].value);

            // getCsvString joins with the current culture's list separator. The expected text is
            // built the same way so the test holds under any culture.
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            Assert.Equal(string.Join(separator, "7", "Yes", "1500", "No", "", ""), script.getCsvString());

            RecordForExcel excel = script.getExcelString();
            // The last Excel section has a null label.
            Assert.Equal(new[] { "Record", "Earth", "Earth Result", null }, excel.section.Select(s => s.label).ToArray());
            Assert.True(excel.section[1].red_color);

            Measurement measurement = script.getJsonMeasurement();
            Assert.Equal(new[] { "7", "14.12.2026", "Yes", "1" }, new[] { measurement.record_num, measurement.date, measurement.overall_result, measurement.device_class });
            Assert.Equal(new[] { "Earth", "VISUAL" }, measurement.test_steps.Select(s => s.name).ToArray());
            // The first measurement step takes its value and unit from the Earth sections, and its
            // result from Check_PassFail.
            Assert.Equal(new[] { "1500", "Ohm", "NOT_USED", "No" }, new[] { measurement.test_steps[0].value, measurement.test_steps[0].unit, measurement.test_steps[0].param, measurement.test_steps[0].result });
        }

        [Fact]
        public void ValidateOnBlanksOnlyForItsOwnValidSection()
        {
            JsonRecord script = DecodeBitRecord();
            // With validate_on pointing at another name, a "False" in Earth's first section leaves
            // its 1500 in place.
            script.pat_record.record.structures[1].validate_on = "Other";
            script.pat_record.record.structures[1].section[0].value = "False";
            script.Check_ValidateOn();
            Assert.Equal("1500", script.pat_record.record.structures[1].section[2].value);
            Assert.Equal("", script.pat_record.record.structures[2].section[2].value);

            script = DecodeBitRecord();
            script.pat_record.record.structures[1].section[0].value = "False";
            // With validate_on as in the file, Check_Valid blanks the Earth value for the same
            // "False".
            script.Check_Valid();
            Assert.Equal("", script.pat_record.record.structures[1].section[2].value);
        }

        [Fact]
        public void InterpretNamesCodesAndBoundsNumbers()
        {
            byte[] data = { 0x00, 0x2C, 0x01, 0x09, 0x86 };
            // At offset 1, bytes 0x2C and 0x01 read low byte first give 0x012C = 300. With an
            // empty minimum and a null maximum, no bound applies.
            Assert.Equal("300", FactoryRecordType.Interpret(FactoryRecordType.DataRecType.MEAS_VAL, data, 1, "", null));
            // 300 is above the maximum of 299, so the maximum is returned with ">".
            Assert.Equal(">299", FactoryRecordType.Interpret(FactoryRecordType.DataRecType.MEAS_VAL, data, 1, "0", "299"));
            // 300 is below the minimum of 301, so the minimum is returned with "<".
            Assert.Equal("<301", FactoryRecordType.Interpret(FactoryRecordType.DataRecType.MEAS_VAL, data, 1, "301", ""));
            // A sub-function byte of 0 gives empty text, and 0x09 gives "9".
            Assert.Equal("", FactoryRecordType.Interpret(FactoryRecordType.DataRecType.MFT_CONT_SUBFUNCTION, data, 0, "", ""));
            Assert.Equal("9", FactoryRecordType.Interpret(FactoryRecordType.DataRecType.MFT_CONT_SUBFUNCTION, data, 3, "", ""));
            // 0x86 is 134.
            Assert.Equal("134", FactoryRecordType.Interpret(FactoryRecordType.DataRecType.MFT_FUNCTION, data, 4, "", ""));
            // Bit 9 of the BitArray is bit 1 of 0x2C, which is 0 and gives FAIL. Bit 10 is bit 2,
            // which is 1 and gives PASS.
            Assert.Equal("FAIL", FactoryRecordType.Interpret(FactoryRecordType.DataRecType.TEST_RES, new BitArray(data), 9, "", ""));
            Assert.Equal("PASS", FactoryRecordType.Interpret(FactoryRecordType.DataRecType.TEST_RES, new BitArray(data), 10, "", ""));
        }
    }
}
