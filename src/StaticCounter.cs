/*
 * Samples the one configured instance and adds its line; an InvalidOperationException leaves the
 * result empty.
 */
using System;

namespace ValteMex.Diagnostics {
    internal class StaticCounter : Counter {
        protected override void QueryCounter() {
            try {
                var item = GetPerformanceCounter(CategoryName, CounterName, InstanceName);
                ProcessCounter(item);
            } catch (InvalidOperationException) {}
        }


    }
}
