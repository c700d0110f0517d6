/*
 * Builds a performance-counter reader from an XML node and collects its readings as CSV lines with
 * a quoted value. GetCounter picks the subclass from Type, and callers then call Run repeatedly
 * and read ToString. Run clears the text and calls the subclass's QueryCounter. QueryCounter
 * resolves instance names and passes each cached PerformanceCounter to ProcessCounter, which adds
 * one line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using ValteMex.Logging;

namespace ValteMex.Diagnostics {
    internal abstract class Counter {
        private enum CounterType {
            Static = 0,
            Pid,
            Sequence,
            MachineName,
            AllInstances
        }

        /// <summary>
        /// Writable copy of the current culture, shared by all counters.
        /// </summary>
        protected static CultureInfo _currentCultureInfoInstance = new CultureInfo(CultureInfo.CurrentCulture.Name);
        /// <summary>
        /// Keyed by the joined names so that later Runs reuse one PerformanceCounter, since
        /// NextValue for calculated counters depends on the previous sample.
        /// </summary>
        private readonly Dictionary<string, PerformanceCounter> _performanceCounters = new Dictionary<string, PerformanceCounter>();
        private string _result;
        private DateTime _lastQueryTime;
        private bool _queriedOnce;
        private bool _doneProcessing;

        public string CategoryName { get; set; }
        public string CounterName { get; set; }
        public string InstanceName { get; set; }
        public TimeSpan Span { get; set; }

        public static Counter GetCounter(XmlNode node) {
            Counter counter;

            // Type is matched case-insensitively. An unknown name makes Enum.Parse throw, while a
            // number outside the enum, such as "7", parses and falls to the default StaticCounter.
            var type = (CounterType)Enum.Parse(typeof(CounterType), node.Attributes["Type"].Value, true);
            switch (type) {
                case CounterType.Sequence:
                    counter = new SequenceCounter();
                    break;

                case CounterType.MachineName:
                    counter = new MachineNameCounter();
                    break;

                case CounterType.Pid:
                    counter = new PidCounter();
                    break;

                case CounterType.Static:
                    counter = new StaticCounter();
                    break;

                case CounterType.AllInstances:
                    counter = new AllInstancesCounter();
                    break;

                default :
                    counter = new StaticCounter();
                    break;
            }

            counter.CategoryName = node.Attributes["CategoryName"].Value;
            counter.CounterName = node.Attributes["CounterName"].Value;
            counter.InstanceName = node.Attributes["InstanceName"].Value;
            // Timespan is in milliseconds and is parsed with the current culture; without it Span
            // stays zero and the counter samples once.
            if (node.Attributes["Timespan"] != null) {
                counter.Span = TimeSpan.FromMilliseconds(Double.Parse(node.Attributes["Timespan"].Value));
            }

            return counter;
        }

        public void Run() {
            if (_doneProcessing) {
                return;
            }

            if (NeedToQuery()) {
                // Clearing first makes ToString return only the latest query's lines.
                _result = string.Empty;
                QueryCounter();
                _lastQueryTime = DateTime.Now;
                _queriedOnce = true;
            }

            if (Span.TotalMilliseconds == 0) {
                _doneProcessing = true;
            }
        }

        protected abstract void QueryCounter();

        private bool NeedToQuery() {
            bool needToCollect = false;
            if (_queriedOnce) {
                TimeSpan timePassed = (DateTime.Now - _lastQueryTime);
                // Example: with Span 5000 ms, a Run 6000 ms after the first query samples again
                // and zeroes Span, so that Run also ends processing; Runs before then do nothing.
                if (timePassed.TotalMilliseconds >= Span.TotalMilliseconds) {
                    Span = TimeSpan.Zero;
                    needToCollect = true;
                } else {
                    Span.Subtract(timePassed);
                }
            } else {
                needToCollect = true;
            }

            return needToCollect;
        }

        public override string ToString() {
            return _result;
        }

        protected PerformanceCounter GetPerformanceCounter(string category, string counter, string instance) {
            var key = category + counter + instance;
            PerformanceCounter counterInstance;

            if (_performanceCounters.ContainsKey(key)) {
                counterInstance = _performanceCounters[key];
            } else {
                counterInstance = new PerformanceCounter(category, counter, instance);
                _performanceCounters[key] = counterInstance;
            }

            return counterInstance;
        }

        protected void ProcessCounter(PerformanceCounter item) {
            string resultLine;

            var value = item.NextValue();
            // Whole readings get the N format with zero decimals, which adds group separators
            // (1234 becomes 1,234 where the separator is a comma); fractional readings such as
            // 12.5 use the float's default text.
            if (value == (int)value) {
                SetNumberFormatInfoDecimalDigits(0);
                // The value is quoted because group separators or decimal commas would otherwise
                // split the CSV field.
                resultLine = string.Format("{0},{1},{2},\"{3}\"", item.CategoryName, item.CounterName, item.InstanceName, value.ToString("N", _currentCultureInfoInstance.NumberFormat));
            }
            else {
                resultLine = string.Format("{0},{1},{2},\"{3}\"", item.CategoryName, item.CounterName, item.InstanceName, value);
            }

            if (string.IsNullOrEmpty(_result)) {
                _result = resultLine;
            } else {
                _result += Environment.NewLine + resultLine;
            }
        }

        protected void SetNumberFormatInfoDecimalDigits(int digits) {
            _currentCultureInfoInstance.NumberFormat.NumberDecimalDigits = digits;
        }
    }
}
