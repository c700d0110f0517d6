using System.Data;
using System.Data.SqlClient;
using System.IO;
using ValteMex.Diagnostics;

namespace ValteMex.Orion.Common
{
    public static class DatabaseFunctions
    {
        /// <summary>
        /// A connection to the configured database, not yet opened.
        /// </summary>
        public static SqlConnection CreateConnection()
        {
            return new SqlConnection(OrionConfiguration.ConnectionString);
        }

        public static SqlConnection OpenNewDatabaseConnection()
        {
            SqlConnection connection = CreateConnection();
            connection.Open();
            return connection;
        }

        /// <summary>
        /// A header row of the column names, then one row per data row.
        /// </summary>
        public static void DataTableToCSV(DataTable table, StreamWriter csvFile)
        {
            foreach (DataColumn column in table.Columns)
            {
                DiagnosticsHelper.AddCsvEntry(csvFile, column.ColumnName);
            }
            csvFile.WriteLine();
            foreach (DataRow row in table.Rows)
            {
                foreach (object value in row.ItemArray)
                {
                    DiagnosticsHelper.AddCsvEntry(csvFile, value.ToString());
                }
                csvFile.WriteLine();
            }
        }
    }
}
