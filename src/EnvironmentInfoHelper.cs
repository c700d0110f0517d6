/*
 * Reports facts about this machine as display strings. Each method reads its source when called;
 * only the ComputerInfo object is kept between calls. On Win32NT the CPU name comes from the
 * registry and free paging space from performance counters. On every other platform both come from
 * /proc files through ReadProcValue. Byte counts go through FormatBytes and are shown as whole
 * megabytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;

namespace ValteMex.Orion.Common
{
    /// <summary>
    /// Facts of this machine, each read when asked for and formatted for a report.
    /// </summary>
    public static class EnvironmentInfoHelper
    {
        /// <summary>
        /// One instance shared by the three memory methods.
        /// </summary>
        private static readonly ComputerInfo computerInfo = new ComputerInfo();

        private static bool IsWindows
        {
            // Only Win32NT counts as Windows; every other PlatformID takes the /proc path.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static string GetOSVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        public static string GetCPUName()
        {
            if (IsWindows)
            {
                // Reads processor 0 only; a missing value gives the "" default, but a missing key
                // gives null.
                return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", "");
            }
            // e.g. the line "model name\t: X" gives "X".
            return ReadProcValue("/proc/cpuinfo", "model name");
        }

        /// <summary>
        /// The processor time of all processors over one second.
        /// </summary>
        public static string GetCPUCurrentUsage()
        {
            using (PerformanceCounter counter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
            {
                // The first NextValue of this rate counter gives 0; the second, a second later,
                // gives the average over that second, so each call blocks for about a second.
                counter.NextValue();
                Thread.Sleep(1000);
                // At most two decimals, e.g. 12.3456 becomes "12.35 %", with the current culture's
                // decimal separator.
                return string.Format("{0:0.##} %", counter.NextValue());
            }
        }

        public static string GetPhysicalMemoryInfo()
        {
            return FormatBytes(computerInfo.TotalPhysicalMemory);
        }

        public static string GetFreeVisiblePhysicalMemoryInfo()
        {
            return FormatBytes(computerInfo.AvailablePhysicalMemory);
        }

        public static string GetFreeVisibleVirtualMemoryInfo()
        {
            return FormatBytes(computerInfo.AvailableVirtualMemory);
        }

        /// <summary>
        /// On Windows the commit charge still free; elsewhere the free swap space.
        /// </summary>
        public static string GetFreeSpaceInPagingFilesInfo()
        {
            if (IsWindows)
            {
                using (PerformanceCounter limit = new PerformanceCounter("Memory", "Commit Limit"))
                using (PerformanceCounter committed = new PerformanceCounter("Memory", "Committed Bytes"))
                {
                    // Both counters are read once as plain byte values; e.g. a 16 GB limit with 10
                    // GB committed gives 6 GB, shown as "6144 MB".
                    return FormatBytes((ulong)(limit.NextValue() - committed.NextValue()));
                }
            }
            // /proc/meminfo gives kB.
            return FormatBytes(ulong.Parse(ReadProcValue("/proc/meminfo", "SwapFree").Split(' ')[0]) * 1024);
        }

        public static string GetCurrentTimeZoneName()
        {
            // The standard-time name, even while daylight saving time is in effect.
            return TimeZoneInfo.Local.StandardName;
        }

        private static string FormatBytes(ulong bytes)
        {
            // Integer division truncates: 1,610,612,736 bytes (1.5 GB) gives "1536 MB", and
            // anything under 1 MB gives "0 MB".
            return string.Format("{0} MB", bytes / (1024 * 1024));
        }

        /// <summary>
        /// The value of the first "name: value" line of a /proc file.
        /// </summary>
        private static string ReadProcValue(string file, string name)
        {
            // The match is by prefix and takes the first line that fits; First throws
            // InvalidOperationException when no line starts with name.
            string line = File.ReadLines(file).First(l => l.StartsWith(name));
            // Everything after the first colon, with surrounding whitespace removed.
            return line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
