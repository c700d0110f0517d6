using System.Data;
using System.Data.SqlClient;

namespace ValteMex.Orion.Common
{
    public static class SqlHelper
    {
        public static SqlCommand GetTextCommand(string sql)
        {
            return new SqlCommand(sql) { CommandType = CommandType.Text };
        }

        /// <summary>
        /// Runs the command on a connection of its own, which closes with the reader.
        /// </summary>
        public static SqlDataReader ExecuteReader(SqlCommand cmd)
        {
            cmd.Connection = DatabaseFunctions.OpenNewDatabaseConnection();
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
