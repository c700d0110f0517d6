using System;

namespace ValteMex.Diagnostics {
    /// <summary>
    /// Reads the configured instance prefixed with the machine name.
    /// </summary>
    internal class MachineNameCounter : Counter {
        protected override void QueryCounter() {
            try {
                var item = GetPerformanceCounter(CategoryName, CounterName, Environment.MachineName + "\\" + InstanceName);
                ProcessCounter(item);
            } catch (InvalidOperationException) {}
        }


    }
}
