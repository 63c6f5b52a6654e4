// Stand-in for Spire.XLS (not served here): only the members that MFTSoftware's Documents call.
// A workbook keeps its cells in memory; files are read and written with NPOI.
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Spire.Xls
{
    public enum ExcelVersion
    {
        Version97to2003,
        Version2007
    }

    public enum LineStyleType
    {
        Thin,
        Thick
    }

    public class Workbook
    {
        public List<Worksheet> Worksheets { get; private set; }

        public Workbook()
        {
            Worksheets = new List<Worksheet> { new Worksheet("Sheet1") };
        }

        /// <summary>
        /// Takes the sheets and their cell texts from the file.
        /// </summary>
        public void LoadFromFile(string fileName, ExcelVersion version)
        {
            // Only sheet names and each cell's formatted text are kept, and the version argument
            // is ignored because NPOI tells the format from the file; Spire.XLS loads styles, row
            // heights and the rest of the workbook as well.
            using (FileStream file = File.OpenRead(fileName))
            {
                IWorkbook book = WorkbookFactory.Create(file);
                DataFormatter formatter = new DataFormatter();
                Worksheets = new List<Worksheet>();
                for (int i = 0; i < book.NumberOfSheets; i++)
                {
                    ISheet source = book.GetSheetAt(i);
                    Worksheet sheet = new Worksheet(source.SheetName);
                    foreach (IRow row in source)
                    {
                        foreach (ICell cell in row)
                            sheet.Cell(cell.RowIndex, cell.ColumnIndex).Text = formatter.FormatCellValue(cell);
                    }
                    Worksheets.Add(sheet);
                }
            }
        }

        /// <summary>
        /// Writes xlsx for Version2007 and xls for Version97to2003.
        /// </summary>
        public void SaveToFile(string fileName, ExcelVersion version)
        {
            // Only cell text, font colour, fill, wrapping, borders, row heights and horizontal
            // page breaks reach the file, which is less than Spire.XLS saves of a workbook.
            IWorkbook book = version == ExcelVersion.Version2007 ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            foreach (Worksheet sheet in Worksheets)
                sheet.Write(book);
            using (FileStream file = File.Create(fileName))
                book.Write(file);
        }
    }

    public class Worksheet
    {
        internal class CellData
        {
            public string Text;
            public Color? FontColor;
            public Color? Fill;
            public bool WrapText;
            public BorderStyle Top, Bottom, Left, Right;
        }

        /// <summary>
        /// The default palette, which both file formats index colours by.
        /// </summary>
        private static readonly HSSFPalette palette = new HSSFWorkbook().GetCustomPalette();

        private readonly string name;
        private readonly Dictionary<Tuple<int, int>, CellData> cells = new Dictionary<Tuple<int, int>, CellData>();
        private readonly Dictionary<int, double> rowHeights = new Dictionary<int, double>();

        internal Worksheet(string name)
        {
            this.name = name;
            Range = new CellRange(this, 0, 0, 0, 0);
            HPageBreaks = new PageBreaks();
        }

        /// <summary>
        /// Range["B46"] or Range["B46:K47"].
        /// </summary>
        public CellRange Range { get; private set; }

        public PageBreaks HPageBreaks { get; private set; }

        /// <summary>
        /// row counts from 1; height is in points.
        /// </summary>
        public void SetRowHeight(int row, double height)
        {
            rowHeights[row - 1] = height;
        }

        internal CellData Cell(int row, int column)
        {
            Tuple<int, int> key = Tuple.Create(row, column);
            CellData cell;
            if (!cells.TryGetValue(key, out cell))
                cells[key] = cell = new CellData();
            return cell;
        }

        internal void Write(IWorkbook book)
        {
            ISheet sheet = book.CreateSheet(name);
            Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
            foreach (KeyValuePair<Tuple<int, int>, CellData> entry in cells)
            {
                ICell cell = (sheet.GetRow(entry.Key.Item1) ?? sheet.CreateRow(entry.Key.Item1)).CreateCell(entry.Key.Item2);
                CellData data = entry.Value;
                if (data.Text != null)
                    cell.SetCellValue(data.Text);
                string key = string.Join(",", data.FontColor, data.Fill, data.WrapText, data.Top, data.Bottom, data.Left, data.Right);
                ICellStyle style;
                if (!styles.TryGetValue(key, out style))
                {
                    styles[key] = style = book.CreateCellStyle();
                    if (data.FontColor.HasValue)
                    {
                        IFont font = book.CreateFont();
                        font.Color = Index(data.FontColor.Value);
                        style.SetFont(font);
                    }
                    if (data.Fill.HasValue)
                    {
                        style.FillForegroundColor = Index(data.Fill.Value);
                        style.FillPattern = FillPattern.SolidForeground;
                    }
                    style.WrapText = data.WrapText;
                    style.BorderTop = data.Top;
                    style.BorderBottom = data.Bottom;
                    style.BorderLeft = data.Left;
                    style.BorderRight = data.Right;
                }
                cell.CellStyle = style;
            }
            foreach (KeyValuePair<int, double> height in rowHeights)
                (sheet.GetRow(height.Key) ?? sheet.CreateRow(height.Key)).HeightInPoints = (float)height.Value;
            // A break at a row is a break after the row above it.
            foreach (int row in HPageBreaks.rows)
                sheet.SetRowBreak(row - 1);
        }

        private static short Index(Color color)
        {
            return palette.FindSimilarColor(color.R, color.G, color.B).Indexed;
        }
    }

    /// <summary>
    /// A rectangle of cells; rows and columns count from 0.
    /// </summary>
    public class CellRange
    {
        private readonly Worksheet sheet;
        internal readonly int firstRow, firstColumn, lastRow, lastColumn;

        internal CellRange(Worksheet sheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            this.sheet = sheet;
            this.firstRow = firstRow;
            this.firstColumn = firstColumn;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
        }

        public CellRange this[string address]
        {
            get
            {
                CellRangeAddress range = CellRangeAddress.ValueOf(address);
                return new CellRange(sheet, range.FirstRow, range.FirstColumn, range.LastRow, range.LastColumn);
            }
        }

        public string Text
        {
            set { Each(cell => cell.Text = value); }
        }

        public CellStyle Style
        {
            get { return new CellStyle(this); }
        }

        /// <summary>
        /// Lines between the cells of the range.
        /// </summary>
        public void BorderInside(LineStyleType line)
        {
            Border(line, true);
        }

        /// <summary>
        /// Lines around the range.
        /// </summary>
        public void BorderAround(LineStyleType line)
        {
            Border(line, false);
        }

        private void Border(LineStyleType line, bool inside)
        {
            BorderStyle style = line == LineStyleType.Thick ? BorderStyle.Thick : BorderStyle.Thin;
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    Worksheet.CellData cell = sheet.Cell(row, column);
                    if ((row == firstRow) != inside)
                        cell.Top = style;
                    if ((row == lastRow) != inside)
                        cell.Bottom = style;
                    if ((column == firstColumn) != inside)
                        cell.Left = style;
                    if ((column == lastColumn) != inside)
                        cell.Right = style;
                }
            }
        }

        internal void Each(Action<Worksheet.CellData> action)
        {
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int column = firstColumn; column <= lastColumn; column++)
                    action(sheet.Cell(row, column));
            }
        }
    }

    public class CellStyle
    {
        private readonly CellRange range;

        internal CellStyle(CellRange range)
        {
            this.range = range;
        }

        public CellFont Font
        {
            get { return new CellFont(range); }
        }

        /// <summary>
        /// The fill.
        /// </summary>
        public Color Color
        {
            set { range.Each(cell => cell.Fill = value); }
        }

        public bool WrapText
        {
            set { range.Each(cell => cell.WrapText = value); }
        }
    }

    public class CellFont
    {
        private readonly CellRange range;

        internal CellFont(CellRange range)
        {
            this.range = range;
        }

        public Color Color
        {
            set { range.Each(cell => cell.FontColor = value); }
        }
    }

    public class PageBreaks
    {
        internal readonly List<int> rows = new List<int>();

        /// <summary>
        /// A break above the range's first row.
        /// </summary>
        public void Add(CellRange range)
        {
            rows.Add(range.firstRow);
        }
    }
}
