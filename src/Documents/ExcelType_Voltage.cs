/*
 * Builds a two-row spreadsheet for one record that carries five results and no parameters, and
 * saves it to its own file. CreateOneRecord makes a new workbook, writes the labels from the start
 * cell rightwards, moves down one row for the values, then frames the block and saves in Excel
 * 2007 format.
 */
using MFTSoftware.Json;
using Spire.Xls;
using System;
using System.Windows;

namespace MFTSoftware.Documents
{
    class ExcelType_Voltage
    {
        /// <summary>
        /// Column cursor as a character code; CreateOneRecord overwrites the '0' start value before
        /// writing.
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
        /// Reads header results 0, 1, 2, 6, 7 and 8 and results 0 to 4 by index, so shorter lists
        /// throw and no file is written.
        /// </summary>
        public void CreateOneRecord(MFT_JsonRecord.MFT_RecordForExcel record, string path, char startColumn, int startRow)
        {
            Workbook workbook = new Workbook();
            Worksheet sheet = workbook.Worksheets[0];

            //Kreiranje jednog rekorda

            row = startRow;
            // The row number is text so that char plus string forms an address like "C7" instead
            // of a numeric sum.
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
            // There are no parameter columns: the five result labels follow "Test result"
            // directly, in columns G to K when starting at 'A'.
            sheet.Range[column + stringRow].Text = record.test_result.results[0].name + " [" + record.test_result.results[0].unit + "]";
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[1].name + " [" + record.test_result.results[1].unit + "]";
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[2].name + " [" + record.test_result.results[2].unit + "]";
            //Ispisivanje rezultata
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[3].name + " [" + record.test_result.results[3].unit + "]";
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[4].name + " [" + record.test_result.results[4].unit + "]";

            //Vrati na prvo poziciju

            column = startColumn;


            //Vrednost rezultata testiranja
            nextRow();
            // Must be refreshed after nextRow, or the values would overwrite the labels.
            stringRow = row.ToString();
            sheet.Range[column + stringRow].Text = record.header.results[0].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[1].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[2].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[6].value;

            nextChar();
            // Names of header entries 7 and 8, joined with a dash even when entry 8's name is
            // empty.
            sheet.Range[column + stringRow].Text = record.header.results[7].name + " - " + record.header.results[8].name;

            nextChar();
            // The evaluation string is copied as is, with no PASS/FAIL mapping or colour.
            sheet.Range[column + stringRow].Text = record.header.results[8].evaluation;

            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[0].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[1].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[2].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[3].value;
            nextChar();
            sheet.Range[column + stringRow].Text = record.test_result.results[4].value;

            // The column ends on the last result because no nextChar follows it, so eleven columns
            // from 'A' at row 2 give "A2:K3". A start after 'P' would step past 'Z'.
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderInside(LineStyleType.Thin);
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderAround(LineStyleType.Thick);

            workbook.SaveToFile(path, ExcelVersion.Version2007);
        }
    }
}
