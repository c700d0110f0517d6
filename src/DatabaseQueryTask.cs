/*
 * Runs a configured T-SQL script on an opened database connection and writes its output into the
 * zip stream. The node's inner text is the script, split into batches, and every batch but the
 * last is run with its results discarded. Run picks one of two outputs: the informational messages
 * the last batch raises, or the rows it returns as CSV. Each path writes a temporary file first,
 * hands it to AddFileToZip under outputFile and then deletes it. Any failure is logged rather than
 * rethrown, so no exception leaves Run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ValteMex.Logging;
using ValteMex.Orion.Common;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;


namespace ValteMex.Diagnostics
{
    class DatabaseQueryTask : Task
    {
        private readonly string description;

        private readonly string outputFile;

        private readonly string query;

        private readonly bool outputMessages;

        private readonly bool outputMessageIsFile;

        static readonly Log log = new Log();

        public DatabaseQueryTask(XmlNode node)
        {
            description = GetAttribute(node, "Description",false);
            outputFile = GetAttribute(node, "OutputFile", false);
            outputMessages = GetAttributeAsBool(node, "OutputMessages", true, false);
            outputMessageIsFile = GetAttributeAsBool(node, "OutputMessageIsFile", true, false);
            query = node.InnerText;
        }

        #region implemented abstract members of Task

        public override string Description
        {
            get { 
                return description;
            }
        }

        public override void Run(ZipOutputStream zipStream, IDictionary<string, string> dupWatcher)
        {
            log.DebugFormat("Querying database: {0}",description);
            // Either flag selects the message path; with both off, the last batch's rows are
            // exported.
            if (outputMessages || outputMessageIsFile)
            {
                log.DebugFormat("   Outputting messages");
                RunOutputMessages(zipStream);
            }
            else
            {
                RunOutputResultset(zipStream);
            }
        }

        private void RunOutputMessages(ZipOutputStream zipStream)
        {
            try
            {
                string tempFileName = null;
                // In file mode no temporary file is made, because a message names the file to add
                // instead.
                if (!outputMessageIsFile)
                {
                    tempFileName = Path.GetTempFileName();
                }
                try
                {
                    // In file mode txtFile is null, and the using block simply skips disposing it.
                    using (StreamWriter txtFile = outputMessageIsFile ? null : new StreamWriter(File.Open(tempFileName, FileMode.OpenOrCreate), System.Text.Encoding.UTF8))
                    {
                        // Batches are split on "GO" followed by CRLF only, so a GO with a bare LF
                        // or trailing spaces stays inside the batch text, and empty batches are
                        // skipped. Every batch but the last runs without output; only the last one
                        // is captured.
                        var queryLines = this.query.Split(new[] { "GO\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        // An empty script leaves no batches, so indexing the last one below throws
                        // and the outer catch logs it.
                        using (var connection = DatabaseFunctions.OpenNewDatabaseConnection())
                        {
                            if (queryLines.Length > 1)
                            {
                                for (int i = 0;i < queryLines.Length - 1;i++)
                                {
                                    var cmd = new System.Data.SqlClient.SqlCommand(queryLines[i], connection);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            // In non-file mode each message becomes a line of the temporary file.
                            // In file mode each message overwrites tempFileName, so the last
                            // message wins and is taken as the path of the file to zip.
                            connection.InfoMessage += (sender, args) =>
                            {
                                lock(this)
                                {
                                    foreach (System.Data.SqlClient.SqlError err in args.Errors)
                                    {
                                        if (outputMessageIsFile)
                                        {
                                            tempFileName = err.Message;
                                        }
                                        else 
                                        {
                                            txtFile.WriteLine(err.Message);
                                        }
                                    }
                                }
                                
                            };
                            using (var cmd = new System.Data.SqlClient.SqlCommand(queryLines[queryLines.Length - 1], connection))
                            {
                                // A timeout of zero lets the last batch run without limit; the
                                // earlier batches keep the command's default timeout.
                                cmd.CommandTimeout = 0;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        if (txtFile != null)
                        {
                            txtFile.Close();
                            txtFile.Dispose();
                        }
                    }
                    // In non-file mode the temp path is always set, so the file is zipped even
                    // when no message arrived; in file mode nothing is zipped unless a message
                    // came.
                    if (!string.IsNullOrEmpty(tempFileName))
                    {
                        AddFileToZip(tempFileName, outputFile, zipStream);
                    }
                }
                finally
                {
                    try
                    {
                        // In file mode this deletes the path taken from the messages. If no
                        // message came, the null path throws and the empty catch absorbs it.
                        File.Delete(tempFileName);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to execute T-SQL on the database (" + description + ")", ex);
            }
        }

        private void RunOutputResultset(ZipOutputStream zipStream)
        {
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();

                var queryLines = this.query.Split(new[] { "GO\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                using (var connection = DatabaseFunctions.OpenNewDatabaseConnection())
                {
                    if (queryLines.Length > 1)
                    {
                        for (int i = 0; i < queryLines.Length - 1; i++)
                        {
                            var cmd = new System.Data.SqlClient.SqlCommand(queryLines[i], connection);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    var sqlda = new System.Data.SqlClient.SqlDataAdapter(queryLines[queryLines.Length - 1], connection);
                    // As in the message path, only the last batch runs without a timeout.
                    sqlda.SelectCommand.CommandTimeout = 0;
                    sqlda.Fill(dt);
                }
                // The connection is already closed here, so the full result set is held in memory
                // in dt.
                var tempFileName = System.IO.Path.GetTempFileName();
                try
                {
                    // Ending the using closes the writer, which flushes the CSV before
                    // AddFileToZip reads the file.
                    using (var file = new StreamWriter(File.Open(tempFileName, FileMode.OpenOrCreate), System.Text.Encoding.UTF8))
                        DatabaseFunctions.DataTableToCSV(dt, file);
                    AddFileToZip(tempFileName, outputFile, zipStream);
                }
                finally
                {
                    try
                    {
                        // The file is deleted whether or not zipping succeeded, and a failed
                        // delete is ignored.
                        File.Delete(tempFileName);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to query the database (" + description + ")", ex);
            }
        }

        #endregion
    }
}
