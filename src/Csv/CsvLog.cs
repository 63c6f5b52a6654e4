using System;
using System.IO;

namespace MFTSoftware.Csv
{
    /// <summary>
    /// Writes a download's lines to a time-stamped .csv file in the log folder, root/path.
    /// </summary>
    class CsvLog
    {
        public static string root = AppDomain.CurrentDomain.BaseDirectory;
        public static string path = "Logs";

        /// <summary>
        /// A file name from the current time, e.g. "MFT_20261214_153000.xlsx" for ".xlsx".
        /// </summary>
        public static string Set_FileName(string ext)
        {
            return "MFT_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ext;
        }

        /// <summary>
        /// One line each; a null line is written empty. Gives the file written.
        /// </summary>
        public string SaveMft(string[] lines)
        {
            string folder = Path.Combine(root, path);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Set_FileName(".csv"));
            File.WriteAllLines(file, lines);
            return file;
        }
    }
}
