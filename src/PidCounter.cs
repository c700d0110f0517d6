/*
 * Samples the counter for each running process whose name equals InstanceName, using the process
 * id to form the instance name. No matching process yields no lines, and the first
 * InvalidOperationException stops the rest.
 */
using System;
using System.Diagnostics;

namespace ValteMex.Diagnostics {
    internal class PidCounter : Counter {
        protected override void QueryCounter() {
            try {
                var processes = Process.GetProcessesByName(InstanceName);
                foreach ( var process in processes ) {
                    var instanceName = string.Format("pid {0}", process.Id);
                    var item = GetPerformanceCounter(CategoryName, CounterName, instanceName);
                    ProcessCounter(item);
                }
            } catch (InvalidOperationException) {}
        }


    }
}
