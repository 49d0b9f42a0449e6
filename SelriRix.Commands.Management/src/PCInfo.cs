/*
 * Samples two system performance counters, total processor time and available memory in megabytes,
 * which are created once and read on each call.
 */
using System;
using System.Management.Automation;
using System.Management;
using System.Diagnostics;

namespace SelriRix.Commands.Management
{
    public class PCInfo
    {
       private PerformanceCounter _cpuCounter;
       private PerformanceCounter _ramCounter;

        public PCInfo()
        {
            _cpuCounter = new PerformanceCounter();
            _cpuCounter.CategoryName = "Processor";
            _cpuCounter.CounterName = "% Processor Time";
            _cpuCounter.InstanceName = "_Total";

            _ramCounter = new PerformanceCounter("Memory", "Available MBytes");
        }

        public float CpuUsage()
        {
            // This is a rate counter, so the first call after construction usually returns 0.
            // Later calls report usage since the previous sample.
            return _cpuCounter.NextValue();
        }

        public float AvailableRAM()
        {
            return _ramCounter.NextValue();
        }
    }
}
