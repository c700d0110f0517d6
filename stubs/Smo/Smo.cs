// Stand-in for SQL Server Management Objects (SMO), which has no version that fits this program
// here: only the members that DatabaseSchemaTask calls. ScriptTransfer scripts the tables and
// columns of the database through the given connection.
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        public ServerConnection(SqlConnection sqlConnection)
        {
            SqlConnectionObject = sqlConnection;
        }

        public SqlConnection SqlConnectionObject { get; private set; }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    using Microsoft.SqlServer.Management.Common;

    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Databases = new DatabaseCollection(this);
        }

        public ServerConnection ConnectionContext { get; private set; }

        public DatabaseCollection Databases { get; private set; }
    }

    public class DatabaseCollection
    {
        private readonly Server server;

        internal DatabaseCollection(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Any name gives a new Database with no check that it exists, unlike SMO, which gives null
        /// for a name not on the server.
        /// </summary>
        public Database this[string name]
        {
            get { return new Database(server, name); }
        }
    }

    public class Database
    {
        internal Database(Server parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public Server Parent { get; private set; }

        public string Name { get; private set; }
    }

    public class ScriptingOptions
    {
        public bool AllowSystemObjects { get; set; }
        public bool AppendToFile { get; set; }
        public bool Bindings { get; set; }
        public bool ContinueScriptingOnError { get; set; }
        public bool Default { get; set; }
        public bool DriAll { get; set; }
        public bool ExtendedProperties { get; set; }
        public string FileName { get; set; }
        public bool FullTextIndexes { get; set; }
        public bool IncludeDatabaseContext { get; set; }
        public bool IncludeHeaders { get; set; }
        public bool Indexes { get; set; }
        public bool SchemaQualify { get; set; }
        public bool SchemaQualifyForeignKeysReferences { get; set; }
        public bool ToFileOnly { get; set; }
        public bool Triggers { get; set; }
        public bool ScriptData { get; set; }
        public bool ScriptDrops { get; set; }
        public bool ScriptSchema { get; set; }
        public bool WithDependencies { get; set; }
    }

    public class Transfer
    {
        // The system schemas of SQL Server, and the catalog of the PostgreSQL behind this
        // machine's SQL Server stand-in.
        private const string SystemSchemaFilter = "WHERE LOWER(TABLE_SCHEMA) NOT IN ('sys', 'information_schema', 'pg_catalog') ";

        private readonly Database database;

        public Transfer(Database database)
        {
            this.database = database;
            Options = new ScriptingOptions();
        }

        public ScriptingOptions Options { get; set; }
        public string DestinationDatabase { get; set; }
        /// <summary>
        /// CopyAllObjects, CopySchema, CopyData and most ScriptingOptions, such as DriAll, Indexes,
        /// Triggers and ScriptData, are ignored here, unlike SMO, which scripts the keys, indexes,
        /// triggers, other objects and data they ask for.
        /// </summary>
        public bool CopyAllObjects { get; set; }
        public bool CopySchema { get; set; }
        public bool CopyData { get; set; }

        /// <summary>
        /// Writes a CREATE TABLE script of every user table to Options.FileName.
        /// </summary>
        public void ScriptTransfer()
        {
            SqlConnection connection = database.Parent.ConnectionContext.SqlConnectionObject;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            // The query reads the catalog of the connection's current database, and the Database
            // name only goes into the USE line, unlike SMO, which scripts the named database.
            string query = "SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE " +
                "FROM INFORMATION_SCHEMA.COLUMNS " + (Options.AllowSystemObjects ? "" : SystemSchemaFilter) +
                "ORDER BY TABLE_SCHEMA, TABLE_NAME, ORDINAL_POSITION";
            StringBuilder script = new StringBuilder();
            if (Options.IncludeDatabaseContext)
            {
                script.AppendFormat("USE [{0}]\r\nGO\r\n", DestinationDatabase ?? database.Name);
            }
            using (SqlCommand command = new SqlCommand(query, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                string table = null;
                while (reader.Read())
                {
                    string name = Options.SchemaQualify ? string.Format("[{0}].[{1}]", reader[0], reader[1]) : string.Format("[{0}]", reader[1]);
                    if (name != table)
                    {
                        EndTable(script, table);
                        if (Options.IncludeHeaders)
                        {
                            script.AppendFormat("/****** Object:  Table {0}    Script Date: {1} ******/\r\n", name, DateTime.Now);
                        }
                        script.AppendFormat("CREATE TABLE {0}(\r\n", name);
                        table = name;
                    }
                    else
                    {
                        script.Append(",\r\n");
                    }
                    string length = reader.IsDBNull(4) ? "" : (reader.GetValue(4).ToString() == "-1" ? "(max)" : "(" + reader.GetValue(4) + ")");
                    script.AppendFormat("\t[{0}] [{1}]{2} {3}NULL", reader[2], reader[3], length, reader[5].ToString() == "YES" ? "" : "NOT ");
                }
                EndTable(script, table);
            }
            using (StreamWriter file = new StreamWriter(Options.FileName, Options.AppendToFile))
            {
                file.Write(script.ToString());
            }
        }

        private static void EndTable(StringBuilder script, string table)
        {
            if (table != null)
            {
                script.Append("\r\n)\r\nGO\r\n");
            }
        }
    }
}
