using System;

namespace ValteMex.Diagnostics {
    /// <summary>
    /// Prefixes the machine name each time it queries, so a second query would prefix it again.
    /// </summary>
    internal class MachineNameCounter : Counter {
        protected override void QueryCounter() {
            try {
                InstanceName = Environment.MachineName + "\\" + InstanceName;
                var item = GetPeformanceCounter(CategoryName, CounterName, InstanceName);
                ProcessCounter(item);
            } catch (InvalidOperationException) {}
        }


    }
}
