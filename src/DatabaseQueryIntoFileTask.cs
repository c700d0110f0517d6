/*
 * Runs an SQL query and turns each result row into one file in the diagnostics zip, with the first
 * column as the file name and the second as its content. Run executes the query through SqlHelper,
 * checks the column count, and passes every row to SaveFileContent. SaveFileContent stages the
 * content in a temporary file and adds it under the output folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using System.Data;
using System.Data.SqlClient;
using ValteMex.Orion.Common;
using System.IO;
using ValteMex.Logging;

namespace ValteMex.Diagnostics
{
    class DatabaseQueryIntoFileTask : Task
    {
        static readonly Log log = new Log();

        readonly string description;
        readonly string outputFolder;
        readonly string query;

        public DatabaseQueryIntoFileTask(XmlNode node)
        {
            this.description = GetAttribute(node, "Description", false);
            this.outputFolder = GetAttribute(node, "OutputFolder", false);
            // The SQL comes from the element's inner text, not from an attribute.
            this.query = node.InnerText;
        }

        public override string Description
        {
            get
            {
                return this.description;
            }
        }

        public override void Run(ZipOutputStream zipStream, IDictionary<string, string> dupWatcher)
        {
            log.DebugFormat("Querying database: {0}", this.description);

            using (SqlCommand cmd = SqlHelper.GetTextCommand(this.query))
            {
                using (IDataReader reader = SqlHelper.ExecuteReader(cmd))
                {
                    // Fewer than two columns stops the whole task with an exception before any row
                    // is read; any columns after the second are ignored.
                    if (reader.FieldCount < 2)
                        throw new InvalidOperationException("Reader has less than 2 fields. Verify the sql query:\n" + this.query);

                    while (reader.Read())
                    {
                        SaveFileContent(zipStream, reader);
                    }
                }
            }
        }

        private void SaveFileContent(ZipOutputStream zipStream, IDataReader reader) 
        {
            // first column is a file name
            string fileName = reader[0].ToString();

            // Any value that is not a byte array, including DBNull, is written as its ToString
            // text in UTF-8, so a null column gives an empty file.
            object fileContent = reader[1];

            string tempFile = Path.GetTempFileName();
			try
			{
            	if (fileContent is byte[])
            	{
	                File.WriteAllBytes(tempFile, (byte[]) fileContent);
            	} 
            	else 
            	{
	                File.WriteAllText(tempFile, fileContent.ToString(), Encoding.UTF8);
				}
            	
                // For example, folder Db and name a.xml give the entry path Db\a.xml. A failure
                // while writing or zipping one row is logged, and the loop moves on to the next
                // row.
                AddFileToZip( tempFile, System.IO.Path.Combine(this.outputFolder, fileName), zipStream);
			}
            catch(Exception e)
            {
                log.Error(e);
            }
            finally
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch
                {
                }		
			}
        }
    }
}
