/*
 * Samples the base instance and then its numbered siblings, InstanceName#1, #2 and so on, each
 * adding a result line.
 */
using System;

namespace ValteMex.Diagnostics {
    internal class SequenceCounter : Counter {
        protected override void QueryCounter() {
            try {
                var item = GetPerformanceCounter(CategoryName, CounterName, InstanceName);
                ProcessCounter(item);
                // There is no exit condition: the loop ends when an instance read throws, such as
                // the InvalidOperationException caught below.
                for ( var i = 1; ;i++ ) {
                    var instanceName = string.Format("{0}#{1}", InstanceName, i);
                    item = GetPerformanceCounter(CategoryName, CounterName, instanceName);
                    ProcessCounter(item);
                }

            } catch (InvalidOperationException) {}
        }


    }
}
