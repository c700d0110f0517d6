using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ValteMex.Diagnostics;

namespace ValteMex.Diagnostics.Tests
{
    /// <summary>
    /// Runs task groups as Program does and reads back the zip they wrote.
    /// </summary>
    static class Runner
    {
        static Runner()
        {
            // Mono's file-backed event log, in a folder of this run, with the Application log that
            // Windows always has; child processes inherit it.
            string eventLog = NewFolder();
            Directory.CreateDirectory(Path.Combine(eventLog, "Application"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLog);
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// An engine over a folder that holds one group whose elements are the given tasks.
        /// </summary>
        public static DiagnosticsEngine Engine(string tasks)
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "Test.diagnostics"), "<Diagnostics>" + tasks + "</Diagnostics>");
            DiagnosticsEngine engine = new DiagnosticsEngine(new DirectoryInfo(folder));
            engine.OutputZipFile = Path.Combine(folder, "out.zip");
            return engine;
        }

        public static Dictionary<string, string> RunGroup(string tasks)
        {
            DiagnosticsEngine engine = Engine(tasks);
            engine.RunTasks();
            return ReadZip(engine.OutputZipFile);
        }

        public static Dictionary<string, string> ReadZip(string path)
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            using (ZipFile zip = new ZipFile(path))
            {
                foreach (ZipEntry entry in zip)
                {
                    using (StreamReader reader = new StreamReader(zip.GetInputStream(entry), Encoding.UTF8))
                    {
                        entries[entry.Name] = reader.ReadToEnd();
                    }
                }
            }
            return entries;
        }

        /// <summary>
        /// Runs SQL on the program's database, to set up what a task reads.
        /// </summary>
        public static void Sql(string sql)
        {
            using (var connection = ValteMex.Orion.Common.DatabaseFunctions.OpenNewDatabaseConnection())
            using (var command = new System.Data.SqlClient.SqlCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public static string NewTableName()
        {
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static string[] Lines(string text)
        {
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
