/*
 * Defines two diagnostics tasks that write CSV data into the zip. SystemInfoTask collects OS, CPU,
 * memory, paging file and time zone values from EnvironmentInfoHelper. EventLogTask exports the
 * entries of one named Windows event log, newest first, up to an optional limit. Both write to a
 * temporary file through a UTF-8 StreamWriter, close it and add it to the zip under the configured
 * OutputFile. They log any failure instead of rethrowing, and they try to delete the temporary
 * file whatever happens.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Security.Cryptography;

using ValteMex.Logging;

using ValteMex.Orion.Common;

namespace ValteMex.Diagnostics
{
    class SystemInfoTask : Task
    {
        static readonly Log log = new Log();

        private readonly string outputFile;

        public SystemInfoTask(XmlNode node)
        {
            this.outputFile = GetAttribute(node, "OutputFile", false);
        }
        
        public override string Description
        {
            get { return ValteMex.Orion.Core.Strings.Resources.DIAGNCODE_VB1_4; }
        }

        public override void Run(ZipOutputStream zipStream, IDictionary<string, string> dupWatcher)
        {
            log.Debug("Getting system information");
            // GetTempFileName creates an empty file, which FileMode.OpenOrCreate below opens
            // rather than replaces.
            string tempFile = Path.GetTempFileName();
            try
            {

                using (StreamWriter csvFile = new StreamWriter(File.Open(tempFile, FileMode.OpenOrCreate), Encoding.UTF8))
                {
                    GetSystemInformation(csvFile);
                }
                base.AddFileToZip(tempFile, outputFile, zipStream);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failure here does not reach the
                // caller of Run. If it happens before AddFileToZip, no entry is added.
                log.Error("Failed to get system information", ex);
            }
            finally
            {
                try
                {
                    // Errors from deleting the file are ignored, so a locked temp file cannot turn
                    // a finished task into a failure.
                    File.Delete(tempFile);
                }
                catch
                {
                    
                }
            }
        }

        /// <summary>
        /// Each row is a name cell and a value cell from AddCsvEntry, closed by WriteLine. The
        /// order of the calls sets the order of the rows in the CSV.
        /// </summary>
        private void GetSystemInformation(StreamWriter csvFile)
        {
           
            csvFile.WriteLine("Parameter, Value");
            DiagnosticsHelper.AddCsvEntry(csvFile, "OSVersion");
            DiagnosticsHelper.AddCsvEntry(csvFile, EnvironmentInfoHelper.GetOSVersion());
            csvFile.WriteLine();

            DiagnosticsHelper.AddCsvEntry(csvFile, "CPUInformation");
            DiagnosticsHelper.AddCsvEntry(csvFile, EnvironmentInfoHelper.GetCPUName());
            csvFile.WriteLine();

            DiagnosticsHelper.AddCsvEntry(csvFile, "CurrentCPUUssage");
            DiagnosticsHelper.AddCsvEntry(csvFile, EnvironmentInfoHelper.GetCPUCurrentUsage());
            csvFile.WriteLine();

            DiagnosticsHelper.AddCsvEntry(csvFile, "TotalPhysicalMemmory");
            DiagnosticsHelper.AddCsvEntry(csvFile, EnvironmentInfoHelper.GetPhysicalMemoryInfo());
            csvFile.WriteLine();

            DiagnosticsHelper.AddCsvEntry(csvFile, "FreePhysicalMemmory");
            DiagnosticsHelper.AddCsvEntry(csvFile, EnvironmentInfoHelper.GetFreeVisiblePhysicalMemoryInfo());
            csvFile.WriteLine();

            DiagnosticsHelper.AddCsvEntry(csvFile, "FreeVirtualMemmory");
            DiagnosticsHelper.AddCsvEntry(csvFile, EnvironmentInfoHelper.GetFreeVisibleVirtualMemoryInfo());
            csvFile.WriteLine();

            DiagnosticsHelper.AddCsvEntry(csvFile, "FreeSpaceInPagingFiles");
            DiagnosticsHelper.AddCsvEntry(csvFile, EnvironmentInfoHelper.GetFreeSpaceInPagingFilesInfo());
            csvFile.WriteLine();

            DiagnosticsHelper.AddCsvEntry(csvFile, "CurrentTimeZone");
            DiagnosticsHelper.AddCsvEntry(csvFile, EnvironmentInfoHelper.GetCurrentTimeZoneName());
            csvFile.WriteLine();
        }
    }

    class EventLogTask : Task
    {
        static readonly Log log = new Log();

        private readonly string logName;
        private readonly string outputFile;
        private readonly int maxEntryCount;
        private readonly string description;

        public EventLogTask(XmlNode node)
        {
            this.logName = GetAttribute(node, "LogName", false);
            this.outputFile = GetAttribute(node, "OutputFile", false);
            this.description = GetAttribute(node, "Description", true);
            // An empty Description attribute falls back to a resource format string filled in with
            // the log name.
            this.description = string.IsNullOrEmpty(this.description) ? string.Format(ValteMex.Orion.Core.Strings.Resources.DIAGNCODE_VB1_5, logName) : description;
            string maxEntryCountAttribute = GetAttribute(node, "MaxEntryCount", true);

            // When MaxEntryCount is empty, the field keeps its default of 0.
            if(maxEntryCountAttribute.Length > 0)
            {
                try
                {
                    // Text such as abc is caught and becomes 0. A number beyond the Int32 range
                    // raises OverflowException, which is not caught here and leaves the
                    // constructor.
                    this.maxEntryCount = Convert.ToInt32(maxEntryCountAttribute);
                }
                catch(FormatException)
                {
                    // MaxEntryCount will be 0
                    this.maxEntryCount = 0;
                }
            }

            
        }

        public override string Description
        {
            get
            {

                return description;
            }
        }

        public override void Run(ZipOutputStream zipStream, IDictionary<string, string> dupWatcher)
        {
            log.DebugFormat("Exporting {0} event log", logName);
            string tempFile = Path.GetTempFileName();
            // The outer try only ensures the temp file is deleted. The inner try logs export
            // failures, so they do not reach the caller of Run.
            try{
                try
                {
                    using (StreamWriter csvFile = new StreamWriter(File.Open(tempFile, FileMode.OpenOrCreate), Encoding.UTF8))
                    {
                        DumpLog(csvFile);
                    }
                    base.AddFileToZip(tempFile, outputFile, zipStream);
                }
                catch (Exception ex)
                {
                    log.Error("Failed to export the " + this.logName + " evtn log.", ex);
                }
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

        /// <summary>
        /// Opens the named log and writes one CSV row per entry. It stops once maxEntryCount rows
        /// are written, or earlier if the log has fewer entries.
        /// </summary>
        private void DumpLog(StreamWriter csvFile)
        {
            
            using (EventLog eventLog = new EventLog(logName))
            {
                int counter = 0;
                // write all entries
				csvFile.WriteLine("Entry Type, Generated Time, Source, Category, Computer, Message");
				EventLogEntryCollection entryCollection = eventLog.Entries;
				// Counting down from the last index puts the newest entries first, so the limit
				// keeps the most recent ones; 500 entries with a limit of 10 export indexes 499
				// down to 490.
				for (int i = entryCollection.Count - 1; i >= 0; i--) // Docs indicate earliest entries first, confirmed in practice.
                {
                	EventLogEntry entry = entryCollection[i];

                    DiagnosticsHelper.AddCsvEntry(csvFile, entry.EntryType.ToString());
                    // ToString uses the thread's current culture for the date format, which Main
                    // leaves unchanged because it sets only the UI culture.
                    DiagnosticsHelper.AddCsvEntry(csvFile, entry.TimeGenerated.ToString());
                    DiagnosticsHelper.AddCsvEntry(csvFile, entry.Source);
                    DiagnosticsHelper.AddCsvEntry(csvFile, entry.Category);
                    DiagnosticsHelper.AddCsvEntry(csvFile, entry.MachineName);
                    DiagnosticsHelper.AddCsvEntry(csvFile, entry.Message);
                    csvFile.WriteLine();

                    counter++;

                    // The check runs after the row is written, so with maxEntryCount 0 one entry is
                    // written, and with 10 ten are.
                    if(counter >= this.maxEntryCount)
                    {
                        // Returning inside the using block still disposes the EventLog.
                        return;
                    }
                }
            }
        }

    }
}
