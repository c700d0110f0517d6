/*
 * Holds fixed settings: the file pattern for task definition files and a default output zip path
 * on the current user's desktop.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace ValteMex.Diagnostics
{
    class Settings
    {
        public static string SettingsFilePattern
        {
            get { return "*.diagnostics"; }
        }

        public static string DefaultOutputFile
        {
            get
            {
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                return Path.Combine(desktop, "CyroVik.zip");
            }
        }
    }
}
