/*
 * Scripts the schema of the application's SQL Server database to a temporary file with SMO and
 * adds that file to a zip stream. The constructor reads its settings from an XML node. Run opens a
 * connection, scripts the database's non-system objects with their dependencies but no data, zips
 * the script and then deletes the temporary file. Errors are logged instead of rethrown.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using ValteMex.Logging;
using ValteMex.Orion.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

namespace ValteMex.Diagnostics
{
    class DatabaseSchemaTask : Task
    {
        static readonly Log log = new Log();

        readonly string description;
        readonly string outputFile;

        /// <summary>
        /// OutputFile is passed on as the entry name when the script is added to the zip.
        /// </summary>
        public DatabaseSchemaTask(XmlNode node)
        {
            this.description = GetAttribute(node, "Description", false);
            this.outputFile = GetAttribute(node, "OutputFile", false);
        }

        public override string Description
        {
            get { return this.description; }
        }

        public override void Run(ZipOutputStream zipStream, IDictionary<string, string> dupWatcher)
        {
            log.DebugFormat("Exporting database schema");
            try
            {
                // The temporary file is created before the inner try so that the finally block can
                // always delete it.
                string tempFile = Path.GetTempFileName();
                try
                {
                    OrionConfiguration.ClearConnectionString();
                    using (SqlConnection connection = DatabaseFunctions.CreateConnection())
                    {
                        ServerConnection serverConnection = new ServerConnection(connection);
                        Server srv = new Server(serverConnection);

                        // The database is looked up by the connection's own database name, so the
                        // script covers whichever database the connection opens.
                        Database db = srv.Databases[connection.Database];

                        ScriptingOptions options = new ScriptingOptions();
                        options.AllowSystemObjects = false;
                        options.AppendToFile = false;
                        options.Bindings = true;
                        // A single object that fails to script is skipped rather than aborting the
                        // whole export.
                        options.ContinueScriptingOnError = true;
                        options.Default = true;
                        options.DriAll = true;
                        options.ExtendedProperties = true;
                        options.FileName = tempFile;
                        options.FullTextIndexes = true;
                        options.IncludeDatabaseContext = true;
                        options.IncludeHeaders = true;
                        options.Indexes = true;
                        options.SchemaQualify = true;
                        options.SchemaQualifyForeignKeysReferences = true;
                        // The script is written only to tempFile, overwriting the empty file that
                        // GetTempFileName created.
                        options.ToFileOnly = true;
                        options.Triggers = true;
                        options.ScriptData = false;
                        options.ScriptDrops = false;
                        options.ScriptSchema = true;
                        options.WithDependencies = true;

                        Transfer trans = new Transfer(db);
                        trans.Options = options;
                        trans.DestinationDatabase = connection.Database;
                        trans.CopyAllObjects = true;
                        trans.CopySchema = true;
                        trans.CopyData = false;
                        // Only a script is produced and no objects are copied; with data excluded,
                        // the output contains schema statements alone.
                        trans.ScriptTransfer();
                    }
                    AddFileToZip(tempFile, this.outputFile, zipStream);
                }
                finally
                {
                    try
                    {
                        // A failed delete is logged here, so it cannot hide an error from the
                        // export itself.
                        File.Delete(tempFile);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from connecting, scripting or zipping are caught and logged here instead
                // of reaching the caller.
                log.Error("Failed to export database schema", ex);
            }
        }
    }
}
