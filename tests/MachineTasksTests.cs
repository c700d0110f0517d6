/*
 * Covers the tasks that read this machine and the two ways the engine is started: the console
 * executable under Mono and MainForm's start button. Runner's static constructor points Mono's
 * file-backed event log at a fresh folder that holds an Application log. The child process
 * inherits that setting, so it shares the store with the in-process tests. Other tests check
 * progress reports, system information, event log limits, each performance counter kind, and that
 * a failing task does not stop the rest.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ValteMex.Diagnostics.Tests
{
    public class MachineTasksTests
    {
        [Fact]
        public void ConsoleRunWritesTheShippedGroupIntoTheZip()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValteMex.Diagnostics.exe");
            string zip = Path.Combine(Runner.NewFolder(), "out.zip");
            // The zip path is the only argument. No group is written here, so the asserted entries
            // come from the group that ships with the program.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + zip + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Reading standard output to the end before WaitForExit keeps a full pipe from
                // blocking the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("Diagnostics will be generated to " + zip, output);
            }
            var entries = Runner.ReadZip(zip);
            Assert.Contains("SystemInfo.csv", entries.Keys);
            Assert.Contains("EventLog/Application.csv", entries.Keys);
            Assert.Contains("PerformanceCounters.csv", entries.Keys);
        }

        [Fact]
        public void WindowRunWritesTheZipWhenStarted()
        {
            DiagnosticsEngine engine = Runner.Engine("<SystemInfoTask OutputFile='SystemInfo.csv' />");
            using (MainForm form = new MainForm(engine))
            {
                // Show makes the button visible, which PerformClick needs before it raises Click.
                form.Show();
                ((Button)form.Controls["startButton"]).PerformClick();
            }
            // The zip is read after the form is disposed, from the path that Runner.Engine set.
            Assert.Contains("SystemInfo.csv", Runner.ReadZip(engine.OutputZipFile).Keys);
        }

        [Fact]
        public void ProgressReportsCarryEachTaskDescription()
        {
            DiagnosticsEngine engine = Runner.Engine(
                "<SystemInfoTask OutputFile='a.csv' /><EventLogTask LogName='Application' OutputFile='b.csv' />");
            var states = new System.Collections.Generic.List<object>();
            var worker = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) => states.Add(e.UserState);
            engine.RunTasks(worker);
            // Neither task has a Description attribute, so each report carries the task's default
            // text, in file order; the event log text includes its LogName.
            Assert.Equal(new object[] { "Gathering system information", "Exporting the Application event log" }, states);
        }

        [Fact]
        public void SystemInformationHoldsEveryValueOfThisMachine()
        {
            string[] rows = Runner.Lines(Runner.RunGroup("<SystemInfoTask OutputFile='SystemInfo.csv' />")["SystemInfo.csv"]);
            // The header has a space after the comma, unlike the data rows.
            Assert.Equal("Parameter, Value", rows[0]);
            // Nine lines means the header plus eight parameters, and none may be empty.
            Assert.Equal(9, rows.Length);
            Assert.All(rows.Skip(1), row => Assert.DoesNotContain(",\"\",", row));
            // The CPU value must match the model name line of /proc/cpuinfo, so this test needs a
            // Linux host.
            string cpu = File.ReadLines("/proc/cpuinfo").First(l => l.StartsWith("model name")).Split(':')[1].Trim();
            Assert.Contains("\"CPUInformation\",\"" + cpu + "\",", rows);
        }

        [Fact]
        public void EventLogGivesTheNewestEntriesUpToTheLimit()
        {
            Runner.NewFolder(); // sets up Runner's event log store before entries are written
            // A random log name keeps these twelve entries apart from other runs.
            string logName = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            EventLog.CreateEventSource(logName + "Source", logName);
            for (int i = 0; i < 12; i++)
            {
                EventLog.WriteEntry(logName + "Source", "entry " + i, EventLogEntryType.Warning);
            }
            var entries = Runner.RunGroup(
                "<EventLogTask LogName='" + logName + "' OutputFile='limited.csv' MaxEntryCount='10' />" +
                "<EventLogTask LogName='" + logName + "' OutputFile='unlimited.csv' />");
            string[] rows = Runner.Lines(entries["limited.csv"]);
            // Twelve entries with a limit of ten give the header and ten rows, newest first: entry
            // 11 down to entry 2, with entries 0 and 1 dropped.
            Assert.Equal(11, rows.Length);
            Assert.StartsWith("\"Warning\",", rows[1]);
            Assert.EndsWith(",\"entry 11\",", rows[1]);
            Assert.EndsWith(",\"entry 2\",", rows[10]);
            // Without MaxEntryCount the limit is 0, which still writes the newest entry.
            Assert.Equal(2, Runner.Lines(entries["unlimited.csv"]).Length);
        }

        [Fact]
        public void PerformanceCountersGiveARowForEachCounterType()
        {
            string[] rows = Runner.Lines(Runner.RunGroup(
                "<PerformanceCounterTask Description='Counters' OutputFile='counters.csv'>" +
                "<counter Type='Static' CategoryName='Processor' CounterName='% Processor Time' InstanceName='_Total' />" +
                "<counter Type='Pid' CategoryName='Process' CounterName='Working Set' InstanceName='bash' />" +
                "<counter Type='MachineName' CategoryName='Processor' CounterName='% Processor Time' InstanceName='0' Timespan='200' />" +
                "<counter Type='AllInstances' CategoryName='Processor' CounterName='% Processor Time' InstanceName='^[0-9]' />" +
                "</PerformanceCounterTask>")["counters.csv"]);
            Assert.Equal("Category Name,CounterName,Instance Name, Value", rows[0]);
            // A Static counter reads the named instance as given, here _Total.
            Assert.StartsWith("Processor,% Processor Time,_Total,\"", rows[1]);
            // A Pid row shows an instance beginning with 'pid ' rather than the given name bash.
            Assert.Contains(rows, row => row.StartsWith("Process,Working Set,pid "));
            // The second sample, taken after the Timespan, reads the instance prefixed only once.
            Assert.Contains("Processor,% Processor Time," + Environment.MachineName + "\\0,\"", rows.Single(row => row.Contains("\\")));
            // AllInstances yields one row per instance matching the pattern, which is one per
            // processor here. The _Total row and the machine-prefixed row share this prefix, so
            // both are excluded from the count.
            Assert.Equal(Environment.ProcessorCount, rows.Count(row => row.StartsWith("Processor,% Processor Time,") && !row.Contains("_Total") && !row.Contains("\\")));
        }

        [Fact]
        public void AFailingTaskIsLoggedAndTheOthersRun()
        {
            var entries = Runner.RunGroup(
                "<EventLogTask OutputFile='no-log-name.csv' />" +
                "<PerformanceCounterTask Description='Bad pattern' OutputFile='bad.csv'>" +
                "<counter Type='AllInstances' CategoryName='Processor' CounterName='% Processor Time' InstanceName='[' /></PerformanceCounterTask>" +
                "<SystemInfoTask OutputFile='SystemInfo.csv' />");
            // The event log task without LogName and the counter task with the invalid pattern '['
            // both fail and leave no entry. SystemInfo still runs, and its file is the only one in
            // the zip.
            Assert.Equal(new[] { "SystemInfo.csv" }, entries.Keys.ToArray());
        }
    }
}
