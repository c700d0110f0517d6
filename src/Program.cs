/*
 * Starts the diagnostics tool by loading task groups from the executable's folder into a
 * DiagnosticsEngine. When a command-line argument gives an output path, it runs all tasks at once
 * without a window. Otherwise it opens MainForm for interactive use.
 */
using System;
using System.Windows.Forms;
using System.IO;

using System.Reflection;

using ValteMex.Logging;
using ValteMex.Orion.Common;
using System.Security.Principal;


namespace ValteMex.Diagnostics
{
    static class Program
    {

        static readonly Log log = new Log();

        
        [STAThread]
        static void Main(string[] args)
        {
            // use the English UI culture
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            

            Log.Configure(""); // no output directory
            
            // Task definitions are looked up beside the executable, not in the current working
            // directory.
            string currentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

           
            DiagnosticsEngine engine = new DiagnosticsEngine(new DirectoryInfo(currentDirectory));
            
            log.DebugFormat("{0} task groups loaded from {1}", engine.Groups.Count, currentDirectory);

            
            // The first argument is the zip path; any further arguments are ignored.
            if (args.Length > 0)
            {
                engine.OutputZipFile = args[0];
                string msg = string.Format("Diagnostics will be generated to {0}", engine.OutputZipFile);
                log.Info(msg);
                Console.WriteLine(msg);
                engine.RunTasks();
                return;
            }
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(engine));
        }
        
        /// <summary>
        /// Walks the control tree depth first and replaces each control's font family while keeping
        /// its size and style; a null collection ends the recursion.
        /// </summary>
        public static void ChangeFont(Control.ControlCollection controlsCollection, string newFont)
        {
            if (controlsCollection != null)
            {
                foreach (Control c in controlsCollection)
                {
                    c.Font = new System.Drawing.Font(newFont, c.Font.Size, c.Font.Style);
                    ChangeFont(c.Controls, newFont);
                }
            }
        }
    }
}
