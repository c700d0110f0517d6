using System.IO;

namespace ValteMex.Diagnostics
{
    static class DiagnosticsHelper
    {
        /// <summary>
        /// Writes one quoted CSV field, quotes doubled, and its separator; the caller ends the row.
        /// </summary>
        public static void AddCsvEntry(StreamWriter csvFile, string value)
        {
            csvFile.Write("\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\",");
        }
    }
}
