/*
 * Builds a two-row spreadsheet for one continuity test record and saves it straight to a file, in
 * two layouts: ExcelType_Continuity_LowR writes one parameter and four results, and
 * ExcelType_Continuity_Cont writes one parameter and two results. Each call makes its own
 * workbook. It writes a label row at the given start cell and a value row beneath it by advancing
 * the column and row fields, then borders the block and saves in Excel 2007 format. Only the
 * cursor fields persist between calls, and CreateOneRecord resets them at its start.
 */
using MFTSoftware.Json;
using Spire.Xls;
using System;
namespace MFTSoftware.Documents
{
    class ExcelType_Continuity_LowR
    {
        /// <summary>
        /// Column letter of the write cursor. The '0' start value is never written to, because
        /// CreateOneRecord sets the cursor from startColumn before any write.
        /// </summary>
        char column = '0';

        int row;

        public void nextChar()
        {
            // Advances the letter by one character code, so 'A' becomes 'B'. Addresses stay
            // single-letter only while the record ends by 'Z', so LowR's eleven columns need a
            // start of 'P' or earlier.
            this.column++;
        }
        public void nextRow()
        {
            this.row++;
        }

        public void CreateOneRecord(MFT_JsonRecord.MFT_RecordForExcel record, string path, char startColumn, int startRow)
        {
            // A fresh workbook is made on each call, so every record goes to its own file at path
            // and nothing written earlier is kept.
            Workbook workbook = new Workbook();
            Worksheet sheet = workbook.Worksheets[0];

            //Kreiranje jednog rekorda

            row = startRow;
            // The row is kept as text because char plus string concatenates into an address such
            // as "A1", while char plus int would add numerically.
            string stringRow = row.ToString();
            column = startColumn;

            //Unesite datum, vreme i rezultat testiranja u titlovima
            ///index 0 - 2
            sheet.Range[column + stringRow].Text = record.header.results[0].name;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[1].name;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[2].name;

            //Unesite broj dokumenta
            ///index 6
            nextChar();
            // Header entries 3 to 5 are skipped. The record must hold at least nine header results
            // (entries 6, 7 and 8 are read), one parameter and four results, or indexing throws
            // before anything is saved.
            sheet.Range[column + stringRow].Text = record.header.results[6].name;

            nextChar();
            sheet.Range[column + stringRow].Text = "Test mode";

            nextChar();
            sheet.Range[column + stringRow].Text = "Test result";

            nextChar();

            //Ispisivanje parametara
            sheet.Range[column + stringRow].Text = record.test_result.parametars[0].name + " [" + record.test_result.parametars[0].unit + "]";

            nextChar();
            //Ispisivanje rezultata
            sheet.Range[column + stringRow].Text = record.test_result.results[0].name + " [" + record.test_result.results[0].unit + "]";
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[1].name + " [" + record.test_result.results[1].unit + "]";
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[2].name + " [" + record.test_result.results[2].unit + "]";
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[3].name + " [" + record.test_result.results[3].unit + "]";


            //Vrati na prvo poziciju

            column = startColumn;


            //Vrednost rezultata testiranja
            nextRow();
            // Recomputed after nextRow; without this the values would overwrite the labels in the
            // first row.
            stringRow = row.ToString();
            sheet.Range[column + stringRow].Text = record.header.results[0].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[1].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[2].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[6].value;

            nextChar();
            // Column E, under the "Test mode" label, holds the names of header entries 7 and 8
            // joined by a dash.
            sheet.Range[column + stringRow].Text = record.header.results[7].name + " - " + record.header.results[8].name;

            nextChar();
            // The evaluation text is written as it comes, with no mapping or colouring.
            sheet.Range[column + stringRow].Text = record.header.results[8].evaluation;

            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.parametars[0].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[0].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[1].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[2].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[3].value;

            // No nextChar follows the last write, so column is the last filled column. With start
            // 'A' and row 1 the block is "A1:K2", with thin lines inside and a thick frame around
            // it.
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderInside(LineStyleType.Thin);
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderAround(LineStyleType.Thick);

            workbook.SaveToFile(path, ExcelVersion.Version2007);
        }
    }

    /// <summary>
    /// Same steps as ExcelType_Continuity_LowR but with only two results, so with start 'A' the
    /// block spans columns A to I.
    /// </summary>
    class ExcelType_Continuity_Cont
    {
        char column = '0';

        int row;

        public void nextChar()
        {
            this.column++;
        }
        public void nextRow()
        {
            this.row++;
        }

        /// <summary>
        /// Needs at least nine header results, one parameter and two results, since each is read by
        /// a fixed index.
        /// </summary>
        public void CreateOneRecord(MFT_JsonRecord.MFT_RecordForExcel record, string path, char startColumn, int startRow)
        {
            Workbook workbook = new Workbook();
            Worksheet sheet = workbook.Worksheets[0];

            //Kreiranje jednog rekorda

            row = startRow;
            // Kept as text so that char plus string yields an address like "C3" rather than a
            // numeric sum.
            string stringRow = row.ToString();
            column = startColumn;

            //Unesite datum, vreme i rezultat testiranja u titlovima
            ///index 0 - 2
            sheet.Range[column + stringRow].Text = record.header.results[0].name;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[1].name;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[2].name;

            //Unesite broj dokumenta
            ///index 6
            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[6].name;

            nextChar();
            sheet.Range[column + stringRow].Text = "Test mode";

            nextChar();
            sheet.Range[column + stringRow].Text = "Test result";

            nextChar();

            //Ispisivanje parametara
            sheet.Range[column + stringRow].Text = record.test_result.parametars[0].name + " [" + record.test_result.parametars[0].unit + "]";

            nextChar();
            //Ispisivanje rezultata
            sheet.Range[column + stringRow].Text = record.test_result.results[0].name + " [" + record.test_result.results[0].unit + "]";
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[1].name + " [" + record.test_result.results[1].unit + "]";


            //Vrati na prvo poziciju

            column = startColumn;


            //Vrednost rezultata testiranja
            nextRow();
            // Refreshed after nextRow, or the values would land on the label row.
            stringRow = row.ToString();
            sheet.Range[column + stringRow].Text = record.header.results[0].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[1].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[2].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[6].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[7].name + " - " + record.header.results[8].name;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[8].evaluation;

            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.parametars[0].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[0].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[1].value;

            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderInside(LineStyleType.Thin);
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderAround(LineStyleType.Thick);

            workbook.SaveToFile(path, ExcelVersion.Version2007);
        }
    }
}
