/*
 * Samples a set of performance counters, possibly several times, and stores their readings as a
 * CSV entry in the diagnostics zip. The constructor builds one Counter for each counter child
 * element. Run calls Run on every counter, sleeps for the shortest positive Span among them and
 * repeats. It then writes each counter's ToString as a row and adds the temporary file to the zip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using ValteMex.Logging;
using System.Threading;
using System.Security.Cryptography;

namespace ValteMex.Diagnostics
{
    class PerformanceCounterTask : Task
    {
        readonly string _description;
        readonly string _outputFile;
        readonly List<Counter> _counters = new List<Counter>();

        public PerformanceCounterTask(XmlNode node)
        {
           
            _description = GetAttribute(node, "Description", false);
            _outputFile = GetAttribute(node, "OutputFile", false);
            

            // Only child elements named exactly counter are used; other elements, comments and
            // text nodes are skipped.
            foreach (XmlNode cNode in node.ChildNodes)
            {
                if (cNode.Name == "counter")
                {
                    _counters.Add(Counter.GetCounter(cNode));
                }
            }
        }

        public override string Description
        {
            get { return _description; }
        }

        public override void Run(ZipOutputStream zipStream, IDictionary<string, string> dupWatcher)
        {
            bool gatherAgain;

            do
            {
                foreach (var counter in _counters)
                {
                    counter.Run();
                }

                int nextQueryTime = GetNextQueryTime();

                // Zero means no counter reports a positive Span, so sampling stops; the counters'
                // Span values alone decide how long this loop runs.
                if (nextQueryTime != 0)
                {
                    gatherAgain = true;
                    Thread.Sleep(nextQueryTime);
                }
                else
                {
                    gatherAgain = false;
                }

            } while (gatherAgain);

            string tempFile = Path.GetTempFileName();
            try
            {
                using (StreamWriter csvFile = new StreamWriter(File.Open(tempFile, FileMode.OpenOrCreate), Encoding.UTF8))
                {
                    // write all entries
                    csvFile.WriteLine("Category Name,CounterName,Instance Name, Value");

                    foreach (var counter in _counters)
                    {
                        string sampleString = counter.ToString();

                        // A counter whose ToString returns null or an empty string adds no row.
                        if (!string.IsNullOrEmpty(sampleString))
                        {
                            csvFile.WriteLine(sampleString);
                        }
                    }
                }

                // The StreamWriter was disposed when its using block ended, so every row is
                // flushed to the temp file before it is zipped.
                AddFileToZip(tempFile, _outputFile, zipStream);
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
        /// Returns the smallest positive Span in whole milliseconds, or 0 if none is positive;
        /// spans of 0, 1500 and 500 ms give 500. The int cast truncates fractions, so 0.4 ms
        /// becomes 0 and ends sampling.
        /// </summary>
        private int GetNextQueryTime()
        {
            int nextQueryTime = 0;

            foreach (Counter counter in _counters)
            {
                if (counter.Span.TotalMilliseconds > 0.0)
                {
                    if (nextQueryTime == 0)
                    {
                        nextQueryTime = (int)counter.Span.TotalMilliseconds;
                    }
                    else
                    {
                        nextQueryTime = (int)Math.Min(nextQueryTime, counter.Span.TotalMilliseconds);
                    }
                }
            }

            return nextQueryTime;
        }
    }
}
