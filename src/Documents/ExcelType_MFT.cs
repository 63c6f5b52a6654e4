/*
 * Collects many test records into one worksheet, each as a shaded label row over a value row, then
 * saves the whole workbook. The instance keeps its workbook, sheet and a column/row cursor across
 * calls. setColumnRow fixes the cursor and the left margin, Open may load a template,
 * CreateOneRecord is called once per record, and Save writes the result. Parameter and result
 * columns follow however many entries each record carries, and evaluations become coloured
 * PASS/FAIL text.
 */
using MFTSoftware.Json;
using Spire.Xls;
using System;
using System.Configuration;
using System.Windows;

namespace MFTSoftware.Documents
{
    class ExcelType_MFT : IDocument
    {
        Workbook workbook;
        Worksheet sheet;
        char column;
        int row;

        char firstcolumn;
        int firstrow;

        /// <summary>
        /// Read when the object is built. If the setting is missing, AppSettings gives null and the
        /// ToString call throws, so no instance can be created.
        /// </summary>
        string template_Eng_Path = ConfigurationManager.AppSettings["Template_Eng_Path"].ToString();

        /// <summary>
        /// Counts the records written so far; every tenth one triggers a page break.
        /// </summary>
        int numberOfRecords;

        //Kreiranje novog fajla i dodela sheeta na koji se upisuju podaci na prvom indexu
        public ExcelType_MFT()
        {
            this.workbook = new Workbook();
            this.sheet = workbook.Worksheets[0];
            column = 'A';
            row = 1;
            this.numberOfRecords = 0;
        }

        //Setovanje pocetnog karaktera i reda na koji se zapocinje sa upisom
        public void setColumnRow(char column, int row)
        {
            // Call this before the first CreateOneRecord. After each record the cursor returns to
            // firstcolumn, which otherwise keeps the default char value.
            this.column = column;
            this.row = row;
            this.firstcolumn = column;
            this.firstrow = row;
        }

        //Potrebne metode za kreiranje fajla i cuvanja istog

        //Cuvanje workbooka
        public void Save(string path)
        {
            workbook.SaveToFile(path, ExcelVersion.Version2007);
        }

        //Otvaranje template fajla kako bi se na istom upisali novi rezultati
        public void Open()
        {
            // The configured template path is appended directly to the application's base
            // directory, and the file is read in the Excel 97-2003 format.
            workbook.LoadFromFile(
                    System.AppDomain.CurrentDomain.BaseDirectory + template_Eng_Path, ExcelVersion.Version97to2003
                    );
            // Taken again after loading, so that later writes go to the template's first sheet.
            this.sheet = workbook.Worksheets[0];
        }

        //U nastavku se nalaze metode za manipulisanje koji se vrse na karaktera i kolona.

        //Povecanje karaktera a samim tim pomeranje u desno kada su u pitanju kolone
        public void nextChar()
        {
            column++;
        }
        //Smanjenje karaktera a samim tim pomeranje u levo kada su u pitanju kolone
        public void prevChar()
        {
            column--;
        }
        //Povecanje reda a samim tim i pomeranje naniže kada su u pitanju redovi
        public void nextRow()
        {
            row++;
        }

        //Kreiranje jednog N rekorda

        public void CreateOneRecord(MFT_JsonRecord.MFT_RecordForExcel record)
        {
            // Counted before writing, so the first record makes the count 1 and the tenth makes it
            // 10.
            numberOfRecords++;
            //Upis test reultata
            nextRow();
            // The record starts one row below the cursor: after setColumnRow('A', 5) the labels go
            // to row 6 and the values to row 7.
            string stringRow = row.ToString();
            // Remembered so that the value row and the borders start under the first label.
            char startColumn = column;
            int startRow = row;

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
            if (record.test_result.parametars != null)
            {
                // One label column per entry. A null or empty list adds no columns.
                foreach (MFT_JsonRecord.MFT_ExcelRow param in record.test_result.parametars)
                {
                    sheet.Range[column + stringRow].Text = param.name + " [" + param.unit + "]";
                    nextChar();
                }
            }
            //Ispisivanje rezultata
            if (record.test_result.results != null)
            {
                foreach (MFT_JsonRecord.MFT_ExcelRow result in record.test_result.results)
                {
                    sheet.Range[column + stringRow].Text = result.name + " [" + result.unit + "]";
                    nextChar();
                }
            }

            // The label row gets a fixed height of 28.
            sheet.SetRowHeight(row, 28);

            //Vrati na prvo poziciju

            column = startColumn;


            //Vrednost rezultata testiranja
            nextRow();
            stringRow = row.ToString();
            sheet.Range[column + stringRow].Text = record.header.results[0].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[1].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[2].value;

            nextChar();
            sheet.Range[column + stringRow].Text = record.header.results[6].value;

            nextChar();
            // When entry 8 has no name, only entry 7's name is written, with no trailing dash.
            // Either way the cursor moves one column.
            if (record.header.results[8].name == "")
            {
                sheet.Range[column + stringRow].Text = record.header.results[7].name;
                nextChar();
            }
            else
            {
                sheet.Range[column + stringRow].Text = record.header.results[7].name + " - " + record.header.results[8].name;
                nextChar();
            }

            // Maps the overall evaluation: VALIDOK becomes green PASS, VALIDNOK becomes red FAIL,
            // and VALID and NOTVALID stay as black text. Any other value leaves the cell
            // unwritten, but its column is still used.
            switch (record.header.results[8].evaluation)
            {
                case "NOTVALID":
                    sheet.Range[column + stringRow].Text = "NOTVALID";
                    sheet.Range[column + stringRow].Style.Font.Color = System.Drawing.Color.Black;
                    break;

                case "VALIDNOK":
                    sheet.Range[column + stringRow].Text = "FAIL";
                    sheet.Range[column + stringRow].Style.Font.Color = System.Drawing.Color.Red;
                    break;

                case "VALID":
                    sheet.Range[column + stringRow].Text = "VALID";
                    sheet.Range[column + stringRow].Style.Font.Color = System.Drawing.Color.Black;
                    break;

                case "VALIDOK":
                    sheet.Range[column + stringRow].Text = "PASS";
                    sheet.Range[column + stringRow].Style.Font.Color = System.Drawing.Color.Green;
                    break;
            }

            nextChar();
            //Ispis prametara
            if (record.test_result.parametars != null)
            {
                foreach (MFT_JsonRecord.MFT_ExcelRow param in record.test_result.parametars)
                {
                    sheet.Range[column + stringRow].Text = param.value;
                    nextChar();

                }
            }
            //Ispis rezultata
            if (record.test_result.results != null)
            {
                // Result values keep their own text and are only coloured by the same evaluation
                // rule. The value row has as many cells as the label row: six plus the parameters
                // plus the results.
                foreach (MFT_JsonRecord.MFT_ExcelRow result in record.test_result.results)
                {
                    sheet.Range[column + stringRow].Text = result.value;

                    switch (result.evaluation)
                    {
                        case "NOTVALID":
                            sheet.Range[column + stringRow].Style.Font.Color = System.Drawing.Color.Black;
                            break;

                        case "VALIDNOK":
                            sheet.Range[column + stringRow].Style.Font.Color = System.Drawing.Color.Red;
                            break;

                        case "VALID":
                            sheet.Range[column + stringRow].Style.Font.Color = System.Drawing.Color.Black;
                            break;

                        case "VALIDOK":
                            sheet.Range[column + stringRow].Style.Font.Color = System.Drawing.Color.Green;
                            break;
                    }

                    nextChar();
                }
            }

            // Every write is followed by nextChar, so the cursor sits one past the last cell;
            // stepping back makes the range end on that cell. With start 'A', one parameter and
            // two results, the last cell is in column I, giving "A6:I7".
            prevChar();
            //Setovanje ivica i sirine jednog rekorda
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderInside(LineStyleType.Thin);
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].BorderAround(LineStyleType.Thick);
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + this.row.ToString()].Style.WrapText = true;
            sheet.SetRowHeight(row, 28);
            // Only the label row, from startColumn to the last column on startRow, is shaded.
            sheet.Range[startColumn.ToString() + startRow.ToString() + ":" + this.column.ToString() + startRow.ToString()].Style.Color = System.Drawing.Color.LightGray;

            //Prebacivanje reda na sledeci koji predstavlja reda gde se upisuju test rezultati

            column = firstcolumn;
            // Leaves the cursor on the row after the values, so the next record's own nextRow puts
            // one blank row between records.
            nextRow();

            // After records 10, 20 and so on, an extra row is skipped and a horizontal page break
            // is added at the cursor cell, so the next record starts after two blank rows.
            if (numberOfRecords % 10 == 0)
            {
                //Prilikom teksta rezultata i njegove vrednosti
                nextRow();
                sheet.HPageBreaks.Add(sheet.Range[column.ToString() + row.ToString()]);
            }


        }
    }
}
