/*
 * These tests take their records from one download from the simulated instrument, shared through
 * the "Instrument" collection. They write the records through the Excel exporters, or a records
 * log through the JSON serializer. Each file is then read back with NPOI to check its texts,
 * colours, borders, row heights and page breaks. They also check that an exporter does not create
 * a missing folder, and that a log which breaks the schema is refused.
 */
using MFTSoftware.Documents;
using MFTSoftware.Json;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MFTSoftware.Tests
{
    [Collection("Instrument")]
    public class DocumentsTests
    {
        private readonly List<MFT_JsonRecord.MFT_RecordForExcel> records;

        /// <summary>
        /// xUnit builds this class anew for each test, so each test decodes its own download from
        /// the shared line; records[i] is record number i + 1, as the Record columns below show
        /// (records[2] is record 3).
        /// </summary>
        public DocumentsTests(InstrumentLine line)
        {
            string[] csv;
            records = line.Download(out csv);
        }

        private static ISheet Saved(string path)
        {
            using (FileStream file = File.OpenRead(path))
                return new XSSFWorkbook(file).GetSheetAt(0);
        }

        /// <summary>
        /// Takes an A1 address such as "G48"; GetRow gives null for a row never written, so a
        /// missing row fails with a NullReferenceException, not an assertion.
        /// </summary>
        private static ICell Cell(ISheet sheet, string address)
        {
            CellReference reference = new CellReference(address);
            return sheet.GetRow(reference.Row).GetCell(reference.Col);
        }

        /// <summary>
        /// Takes a 1-based row number as Excel shows it and gives the texts of the cells that row
        /// has, in order.
        /// </summary>
        private static string[] Row(ISheet sheet, int row)
        {
            return sheet.GetRow(row - 1).Cells.Select(cell => cell.StringCellValue).ToArray();
        }

        [Fact]
        public void SaveExcelWritesTheRecordsUnderTheTemplate()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            IDocument doc = new ExcelType_MFT();
            doc.Open();
            // With the start at B46, the header is expected on row 47 and the first record's
            // values on row 48, in columns B to J.
            doc.setColumnRow('B', 46);
            foreach (MFT_JsonRecord.MFT_RecordForExcel record in records)
                doc.CreateOneRecord(record);
            doc.Save(path);

            ISheet sheet = Saved(path);
            IWorkbook book = sheet.Workbook;
            Assert.Equal("MFT test report", Cell(sheet, "A1").StringCellValue);
            Assert.Equal(new[] { "Date", "Time", "Record", "Document", "Test mode", "Test result", "Type []", "Z [Ohm]", "Ipsc [A]" }, Row(sheet, 47));
            Assert.Equal(new[] { "14.12.2026", "10:30:01", "1", "101", "LINE - Z LINE", "PASS", "off", "45", "512" }, Row(sheet, 48));
            Assert.Equal(HSSFColor.Green.Index, Cell(sheet, "G48").CellStyle.GetFont(book).Color);
            Assert.Equal(HSSFColor.Grey25Percent.Index, Cell(sheet, "B47").CellStyle.FillForegroundColor);
            Assert.Equal(BorderStyle.Thick, Cell(sheet, "B47").CellStyle.BorderLeft);
            Assert.Equal(BorderStyle.Thin, Cell(sheet, "B47").CellStyle.BorderBottom);
            Assert.Equal(BorderStyle.Thick, Cell(sheet, "J48").CellStyle.BorderRight);
            Assert.Equal(28, sheet.GetRow(47).HeightInPoints);

            // Each record takes three rows, so record n has its values on row 48 + 3(n - 1): F51
            // is record 2's test mode, G54 record 3's result and G57 record 4's.
            Assert.Equal("R ISO", Cell(sheet, "F51").StringCellValue);
            Assert.Equal("FAIL", Cell(sheet, "G54").StringCellValue);
            Assert.Equal(HSSFColor.Red.Index, Cell(sheet, "G54").CellStyle.GetFont(book).Color);
            Assert.Equal(HSSFColor.Red.Index, Cell(sheet, "I54").CellStyle.GetFont(book).Color);
            Assert.Equal("VALID", Cell(sheet, "G57").StringCellValue);

            // Ten records take rows 47 to 76; the break comes after row 76 and record 11 starts at 78.
            Assert.Equal(new[] { 76 - 1 }, sheet.RowBreaks);
            // Record 11's values are on row 79, one below the 48 + 3 × 10 = 78 that the three-row
            // step alone gives.
            Assert.Equal("10:30:11", Cell(sheet, "C79").StringCellValue);
        }

        [Fact]
        public void OneRecordExportersSaveTheirWorkbooks()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            // Each exporter writes a whole new workbook at path with its table at A1, so the path
            // is reused, and Saved reopens the file for every check.
            new ExcelType_Continuity_LowR().CreateOneRecord(records[2], path, 'A', 1);
            Assert.Equal(new[] { "Date", "Time", "Record", "Document", "Test mode", "Test result", "Limit [Ohm]", "R [Ohm]", "R+ [Ohm]", "R- [Ohm]", "Zero [Ohm]" }, Row(Saved(path), 1));
            Assert.Equal(new[] { "14.12.2026", "10:30:03", "3", "103", "CONTINUITY - R LOW", "VALIDNOK", "2", "5", "5", "6", "0" }, Row(Saved(path), 2));
            Assert.Equal(BorderStyle.Thick, Cell(Saved(path), "K2").CellStyle.BorderBottom);

            new ExcelType_Continuity_Cont().CreateOneRecord(records[5], path, 'A', 1);
            Assert.Equal(new[] { "14.12.2026", "10:30:06", "6", "106", "CONTINUITY - R CONT", "VALIDOK", "2", "1", "0" }, Row(Saved(path), 2));

            new ExcelType_Riso().CreateOneRecord(records[1], path, 'A', 1);
            // Skip(6) drops the columns every exporter shares, Date to Test result, so only this
            // type's own columns are compared.
            Assert.Equal(new[] { "Voltage [V]", "Limit [MOhm]", "Riso [MOhm]", "Um [V]" }, Row(Saved(path), 1).Skip(6));
            Assert.Equal(new[] { "500", "1", "999", "523" }, Row(Saved(path), 2).Skip(6));

            new ExcelType_Voltage().CreateOneRecord(records[3], path, 'A', 1);
            Assert.Equal(new[] { "U L-N [V]", "U L-PE [V]", "U N-PE [V]", "f [Hz]", "U L-L [V]" }, Row(Saved(path), 1).Skip(6));
            // Skip(4) starts at Test mode, whose text for this record has nothing after the dash.
            Assert.Equal(new[] { "VOLTAGE - ", "VALID", "230", "231", "1", "50", "400" }, Row(Saved(path), 2).Skip(4));
        }

        [Fact]
        public void SavingIntoAMissingFolderFails()
        {
            // The GUID folder is never created, so every exporter's save must throw instead of
            // creating it, unlike CsvLog.SaveMft, which creates its folder.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "report.xlsx");
            IDocument doc = new ExcelType_MFT();
            doc.Open();
            doc.setColumnRow('B', 46);
            doc.CreateOneRecord(records[0]);
            Assert.Throws<DirectoryNotFoundException>(() => doc.Save(path));
            Assert.Throws<DirectoryNotFoundException>(() => new ExcelType_Continuity_LowR().CreateOneRecord(records[2], path, 'A', 1));
            Assert.Throws<DirectoryNotFoundException>(() => new ExcelType_Continuity_Cont().CreateOneRecord(records[5], path, 'A', 1));
            Assert.Throws<DirectoryNotFoundException>(() => new ExcelType_Riso().CreateOneRecord(records[1], path, 'A', 1));
            Assert.Throws<DirectoryNotFoundException>(() => new ExcelType_Voltage().CreateOneRecord(records[3], path, 'A', 1));
        }

        [Fact]
        public void RecordsLogIsWrittenAndCheckedAgainstTheSchema()
        {
            JsonRecordsLog log = new JsonRecordsLog();
            log.setUpHeader("SN1234", "session-1");
            log.measuerements.Add(RecordDecodingTests.DecodeBitRecord().getJsonMeasurement());
            // The log goes to Logs/SN1234.records.json under the application folder, and true
            // means it was written and fit the schema.
            Assert.True(JsonNetSerializer.SerializeRecordsToJson(log, "SN1234"));
            string written = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "SN1234.records.json"));
            Assert.Contains("\"instrument_sn\": \"SN1234\"", written);

            log.measuerements.Add(new Measurement());
            // A default Measurement added to the log makes the same call return false.
            Assert.False(JsonNetSerializer.SerializeRecordsToJson(log, "SN1234"));
        }
    }
}
