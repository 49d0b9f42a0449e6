using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using log4net;

namespace SelriRix.ApplicationService.Share.Scheduler.PerfCounters
{
    /// <summary>
    /// Samples the performance counters that have been asked for once a second and keeps their
    /// last values, so readers never wait on a counter. One instance per process.
    /// </summary>
    public class CounterCache
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly CounterCache _instance = new CounterCache();

        public const int SampleInterval = 1000;

        // A path whose counter could not be opened keeps a null counter and reads 0.
        private readonly Dictionary<string, PerformanceCounter> _counters = new Dictionary<string, PerformanceCounter>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private Thread _sampler;

        private CounterCache()
        {
        }

        public static CounterCache Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Starts the sampling thread; later calls do nothing.
        /// </summary>
        public void Start()
        {
            lock (_counters)
            {
                if (_sampler != null)
                {
                    return;
                }
                _sampler = new Thread(Sample);
                _sampler.IsBackground = true;
                _sampler.Name = "Counter Cache";
                _sampler.Start();
            }
        }

        /// <summary>
        /// The last sampled value of a counter path such as "\Processor(_Total)\% Processor Time"
        /// (a leading "\\machine" is ignored). A path read for the first time is added to the
        /// sampling and reads 0 until its next sample.
        /// </summary>
        public float this[string counterPath]
        {
            get
            {
                lock (_counters)
                {
                    if (!_counters.ContainsKey(counterPath))
                    {
                        _counters.Add(counterPath, Open(counterPath));
                        _values[counterPath] = NextValue(counterPath, _counters[counterPath]);
                    }
                    return _values[counterPath];
                }
            }
        }

        private static PerformanceCounter Open(string counterPath)
        {
            try
            {
                // \\machine\category(instance)\counter: the last two parts are taken
                string[] parts = counterPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                string category = parts[parts.Length - 2];
                string instance = string.Empty;
                int open = category.IndexOf('(');
                if (open > 0 && category.EndsWith(")"))
                {
                    instance = category.Substring(open + 1, category.Length - open - 2);
                    category = category.Substring(0, open);
                }
                return new PerformanceCounter(category, parts[parts.Length - 1], instance, true);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Performance counter {0} could not be opened: {1}", counterPath, ex.Message);
                return null;
            }
        }

        private static float NextValue(string counterPath, PerformanceCounter counter)
        {
            try
            {
                return counter == null ? 0 : counter.NextValue();
            }
            catch (Exception ex)
            {
                log.DebugFormat("Performance counter {0} not read: {1}", counterPath, ex.Message);
                return 0;
            }
        }

        private void Sample()
        {
            while (true)
            {
                Thread.Sleep(SampleInterval);
                lock (_counters)
                {
                    foreach (KeyValuePair<string, PerformanceCounter> counter in _counters)
                    {
                        _values[counter.Key] = NextValue(counter.Key, counter.Value);
                    }
                }
            }
        }
    }
}
