/*
 * Builds diagnostics tasks from XML settings files and runs them into a single zip file. The
 * constructor reads each file in the folder that matches Settings.SettingsFilePattern. It turns
 * each element under the root into an instance of the Task subclass with the same name, and keeps
 * one file's tasks together as a group. RunTasks then creates OutputZipFile once and runs the
 * groups in order. Every task writes to the same ZipOutputStream and shares one dupWatcher
 * dictionary. A task that fails to load or to run is logged and skipped, so the others still run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using ValteMex.Logging;

namespace ValteMex.Diagnostics
{
    /// <summary>
    /// Loads every task group of a folder and runs all their tasks into one zip.
    /// </summary>
    class DiagnosticsEngine
    {
        static readonly Log log = new Log();

        private readonly List<List<Task>> groups = new List<List<Task>>();

        public DiagnosticsEngine(DirectoryInfo directory)
        {
            // Default path, which MainForm shows in its text box and may replace before RunTasks.
            OutputZipFile = Settings.DefaultOutputFile;
            // Groups follow the order GetFiles returns, and that order is also the run order; a
            // folder with no matching file gives no groups.
            foreach (FileInfo file in directory.GetFiles(Settings.SettingsFilePattern))
            {
                // XmlDocument.Load keeps the CRLF line ends that the GO split of a query needs.
                XmlDocument document = new XmlDocument();
                document.Load(file.FullName);
                List<Task> group = new List<Task>();
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    // Comments, text and other non-element nodes name no task and are passed over.
                    if (node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    // Each element names its task class.
                    try
                    {
                        // With true, an unknown name throws into the catch below; e.g. an element
                        // <Foo> resolves to ValteMex.Diagnostics.Foo, searched in the calling
                        // assembly and mscorlib only.
                        Type type = Type.GetType(typeof(Task).Namespace + "." + node.Name, true);
                        // Each task class needs a public constructor taking the XmlNode; a missing
                        // or throwing constructor is logged too, and the element is left out of
                        // its group.
                        group.Add((Task)Activator.CreateInstance(type, node));
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to load the task " + node.Name + " of " + file.Name, ex);
                    }
                }
                // Added even when every element failed, giving an empty group.
                groups.Add(group);
            }
        }

        public List<List<Task>> Groups
        {
            get { return groups; }
        }

        public string OutputZipFile { get; set; }

        /// <summary>
        /// Runs every task into OutputZipFile; a worker, when given, gets each task's Description
        /// as the UserState of its progress report.
        /// </summary>
        public void RunTasks(BackgroundWorker worker = null)
        {
            IDictionary<string, string> dupWatcher = new Dictionary<string, string>();
            int taskCount = 0;
            int done = 0;
            // The total over all groups, used only for the progress percentage.
            groups.ForEach(group => taskCount += group.Count);
            // File.Create overwrites an existing file; the zip is finished when the stream is
            // disposed after the last task.
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(OutputZipFile)))
            {
                foreach (List<Task> group in groups)
                {
                    foreach (Task task in group)
                    {
                        if (worker != null)
                        {
                            // Reported before the task runs, so with 4 tasks the percentages are
                            // 0, 25, 50 and 75; taskCount cannot be zero here because a task
                            // exists.
                            worker.ReportProgress(done * 100 / taskCount, task.Description);
                        }
                        try
                        {
                            // The one dupWatcher lives for the whole run and is seen by every task
                            // in every group.
                            task.Run(zipStream, dupWatcher);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Task failed: " + task.Description, ex);
                        }
                        // Counted whether the task succeeded or failed, so progress always moves
                        // on.
                        done++;
                    }
                }
            }
            log.Info("Diagnostics written to " + OutputZipFile);
        }
    }
}
