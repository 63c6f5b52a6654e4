/*
 * Builds a two-row spreadsheet for one record with two parameters and two results, and saves it to
 * its own file. CreateOneRecord makes a new workbook, writes labels at the start cell and values
 * in the row below by stepping the column and row fields, then frames the block and saves in Excel
 * 2007 format.
 */
using MFTSoftware.Json;
using Spire.Xls;
using System;
namespace MFTSoftware.Documents
{
    class ExcelType_Riso
    {
        /// <summary>
        /// Cursor letter, reset from startColumn on every call, so the '0' start value is never
        /// written to.
        /// </summary>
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
        /// The record needs at least nine header results, two parameters and two results, because
        /// those indexes are read directly. A shorter list throws before the file is saved.
        /// </summary>
        public void CreateOneRecord(MFT_JsonRecord.MFT_RecordForExcel record, string path, char startColumn, int startRow)
        {
            Workbook workbook = new Workbook();
            Worksheet sheet = workbook.Worksheets[0];

            //Kreiranje jednog rekorda

            row = startRow;
            // Kept as text so that char plus string builds an address such as "B4"; char plus int
            // would add numerically.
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
            // Both parameter labels come right after "Test result", in columns G and H when
            // starting at 'A'.
            sheet.Range[column + stringRow].Text = record.test_result.parametars[1].name + " [" + record.test_result.parametars[1].unit + "]";

            nextChar();
            //Ispisivanje rezultata
            sheet.Range[column + stringRow].Text = record.test_result.results[0].name + " [" + record.test_result.results[0].unit + "]";
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[1].name + " [" + record.test_result.results[1].unit + "]";


            //Vrati na prvo poziciju

            column = startColumn;


            //Vrednost rezultata testiranja
            nextRow();
            // Refreshed after nextRow; otherwise the values would land on the label row.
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
            // The raw evaluation string goes in under "Test result", without mapping or colour.
            sheet.Range[column + stringRow].Text = record.header.results[8].evaluation;

            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.parametars[0].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.parametars[1].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[0].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[1].value;

            // The last write has no nextChar after it, so column is the last filled cell. Ten
            // columns from 'A' at row 1 give "A1:J2", so the start must be 'Q' or earlier to stay
            // within single letters.
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderInside(LineStyleType.Thin);
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderAround(LineStyleType.Thick);

            workbook.SaveToFile(path, ExcelVersion.Version2007);
        }
    }
}
