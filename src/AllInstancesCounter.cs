/*
 * Samples one counter on every instance of a category, or just those matched by the InstanceName
 * pattern, adding a result line per instance.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace ValteMex.Diagnostics {
    internal class AllInstancesCounter : Counter {
        protected override void QueryCounter() {
            try {
                var category = new PerformanceCounterCategory(CategoryName);
                foreach ( var instance in category.GetInstanceNames() ) {
                    try {
                        // The pattern is unanchored, so sql keeps both sqlservr and mssql, and an
                        // empty pattern keeps all instances.
                        if (!string.IsNullOrEmpty(InstanceName) && !Regex.IsMatch( instance, InstanceName)) {
                            continue;
                        }

                        var item = GetPerformanceCounter(CategoryName, CounterName, instance);
                        ProcessCounter(item);
                    } catch (InvalidOperationException) { }
                }
            } catch (InvalidOperationException) {}
        }


    }
}
