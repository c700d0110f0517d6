/*
 * Checks the database tasks end to end. Each test writes a task group through Runner, runs it and
 * reads the zip back as text. Some tests first prepare tables with Runner.Sql. Tables get random
 * names from Runner.NewTableName, so runs do not collide in the shared database.
 */
using System.IO;
using System.Linq;
using System.Security;
using Xunit;

namespace ValteMex.Diagnostics.Tests
{
    public class DatabaseTasksTests
    {
        [Fact]
        public void QueryGivesTheLastBatchRowsAfterTheEarlierBatches()
        {
            string table = Runner.NewTableName();
            // GO lines split this into three batches. The table is created and filled by the first
            // two, and only the last batch's SELECT should reach the CSV.
            string query = "CREATE TABLE " + table + " (name varchar(20), amount int)\r\nGO\r\n" +
                "INSERT INTO " + table + " VALUES ('say \"hi\" ~', 1), ('b', NULL)\r\nGO\r\n" +
                "SELECT name, amount FROM " + table + " ORDER BY name\r\nGO\r\n";
            // SecurityElement.Escape keeps the quotes and markup characters in the SQL from
            // breaking the XML of the group file.
            string csv = Runner.RunGroup("<DatabaseQueryTask Description='Query' OutputFile='query.csv' OutputMessages='false' OutputMessageIsFile='false'>" +
                SecurityElement.Escape(query) + "</DatabaseQueryTask>")["query.csv"];
            // Every field is quoted and followed by a comma, and embedded quotes are doubled. NULL
            // becomes an empty quoted field. Rows keep the ORDER BY order, so 'b' comes before
            // 'say...'.
            Assert.Equal(new[] { "\"name\",\"amount\",", "\"b\",\"\",", "\"say \"\"hi\"\" ~\",\"1\"," }, Runner.Lines(csv));
        }

        [Fact]
        public void MessagesGiveTheLastBatchPrintsOnly()
        {
            string text = Runner.RunGroup("<DatabaseQueryTask Description='Messages' OutputFile='messages.txt' OutputMessages='true' OutputMessageIsFile='false'>" +
                "PRINT 'earlier batch'\r\nGO\r\nPRINT 'one ~'\r\nSELECT 1\r\nPRINT CONCAT('two', 2)\r\nGO\r\n</DatabaseQueryTask>")["messages.txt"];
            // The earlier batch's PRINT and the SELECT result are left out; only the last batch's
            // two PRINT messages appear.
            Assert.Equal(new[] { "one ~", "two2" }, Runner.Lines(text));
        }

        [Fact]
        public void LastMessageNamesTheFileToArchive()
        {
            string file = Path.Combine(Runner.NewFolder(), "server.log");
            File.WriteAllText(file, "written by the server");
            // Both message flags default to true, so the messages name a file.
            var entries = Runner.RunGroup("<DatabaseQueryTask Description='File' OutputFile='server/server.log'>" +
                "PRINT 'not a file'\r\nPRINT '" + file + "'</DatabaseQueryTask>");
            // Only the last message is taken as a path; 'not a file' is ignored. The file's
            // content is stored under the OutputFile entry name.
            Assert.Equal("written by the server", entries["server/server.log"]);
            // The named file is removed once its content is archived.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void RowsBecomeFilesAndATooNarrowQueryFailsOnlyItsTask()
        {
            string texts = Runner.NewTableName(), blobs = Runner.NewTableName();
            Runner.Sql("CREATE TABLE " + texts + " (name text, content text); INSERT INTO " + texts + " VALUES ('a.txt', 'caf\u00e9'), ('b.txt', '');" +
                "CREATE TABLE " + blobs + " (name text, content bytea); INSERT INTO " + blobs + " VALUES ('c.bin', '\\x0001c3a9')");
            // Each row becomes a file under OutputFolder, named by its first column and filled
            // from its second. The one-column query fails and adds nothing, while the tasks before
            // and after it still write their files.
            var entries = Runner.RunGroup(
                "<DatabaseQueryIntoFileTask Description='Texts' OutputFolder='files'>SELECT name, content FROM " + texts + "</DatabaseQueryIntoFileTask>" +
                "<DatabaseQueryIntoFileTask Description='One column' OutputFolder='none'>SELECT name FROM " + texts + "</DatabaseQueryIntoFileTask>" +
                "<DatabaseQueryIntoFileTask Description='Blobs' OutputFolder='files'>SELECT name, content FROM " + blobs + "</DatabaseQueryIntoFileTask>");
            Assert.Equal(new[] { "files/a.txt", "files/b.txt", "files/c.bin" }, entries.Keys.OrderBy(k => k).ToArray());
            Assert.Equal("caf\u00e9", entries["files/a.txt"]);
            // An empty content value still yields an entry.
            Assert.Equal("", entries["files/b.txt"]);
            // bytea bytes are written unchanged, and ReadZip decodes entries as UTF-8, so the last
            // two bytes come back as one character.
            Assert.Equal("\0\u0001\u00e9", entries["files/c.bin"]);
        }

        [Fact]
        public void SchemaScriptNamesTheTablesAndColumns()
        {
            string table = Runner.NewTableName();
            Runner.Sql("CREATE TABLE " + table + " (id int NOT NULL, title varchar(40))");
            string script = Runner.RunGroup("<DatabaseSchemaTask Description='Schema' OutputFile='schema.sql' />")["schema.sql"];
            Assert.StartsWith("USE [diagnostics]", script);
            // Columns use bracketed server type names, with NULL or NOT NULL written out, CRLF
            // line endings and tab indents.
            Assert.Contains("CREATE TABLE [public].[" + table + "](\r\n\t[id] [integer] NOT NULL,\r\n\t[title] [character varying](40) NULL\r\n)", script);
            Assert.DoesNotContain("[pg_catalog]", script);
        }
    }
}
