// Stand-in for the System Monitor ActiveX control (sysmon.ocx through its interop assemblies
// AxSystemMonitor and SystemMonitor), which COM does not give under Mono: a plain control with only the
// members 010 uses. It keeps the counters added to it and, once a second, reads each through
// System.Diagnostics.PerformanceCounter (0 where the counter cannot be read) and raises OnSampleCollected.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SystemMonitor;

namespace SystemMonitor
{
    public interface DICounterItem
    {
        string Path { get; }
        uint Color { get; }
        double Value { get; }
    }

    public interface ICounterItem : DICounterItem
    {
    }

    /// <summary>
    /// The control's counters, numbered from 1.
    /// </summary>
    public class Counters : IEnumerable
    {
        internal readonly List<ICounterItem> Items = new List<ICounterItem>();

        public int Count
        {
            get { return Items.Count; }
        }

        public object this[object index]
        {
            get { return Items[Convert.ToInt32(index) - 1]; }
        }

        public void Remove(object index)
        {
            Items.RemoveAt(Convert.ToInt32(index) - 1);
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }
}

namespace AxSystemMonitor
{
    public class DISystemMonitorEvents_OnCounterAddedEvent
    {
    }

    public class DISystemMonitorEvents_OnCounterDeletedEvent
    {
    }

    public delegate void DISystemMonitorEvents_OnCounterAddedEventHandler(object sender, DISystemMonitorEvents_OnCounterAddedEvent e);
    public delegate void DISystemMonitorEvents_OnCounterDeletedEventHandler(object sender, DISystemMonitorEvents_OnCounterDeletedEvent e);

    /// <summary>
    /// Derives from Control, whereas an AxImp-generated wrapper derives from AxHost. Here OcxState
    /// is a plain property that loads nothing into the control, while AxHost applies a state set
    /// through it.
    /// </summary>
    public class AxSystemMonitor : Control, ISupportInitialize
    {
        // Chart colours handed to counters in turn, as OLE colours.
        private static readonly Color[] Palette = { Color.Lime, Color.Red, Color.Blue, Color.Yellow, Color.Magenta, Color.Cyan };
        private readonly Timer _sampleTimer;

        public AxSystemMonitor()
        {
            Counters = new Counters();
            _sampleTimer = new Timer { Interval = 1000 };
            _sampleTimer.Tick += (s, e) => CollectSample();
        }

        public AxHost.State OcxState { get; set; }
        public bool ShowLegend { get; set; }
        public bool ShowValueBar { get; set; }
        public Counters Counters { get; private set; }

        public event DISystemMonitorEvents_OnCounterAddedEventHandler OnCounterAdded;
        public event DISystemMonitorEvents_OnCounterDeletedEventHandler OnCounterDeleted;
        public event EventHandler OnSampleCollected;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            _sampleTimer.Start();
        }

        public void AddCounter(string pathName, out ICounterItem counterItem)
        {
            counterItem = new CounterItem(pathName, (uint)ColorTranslator.ToOle(Palette[Counters.Count % Palette.Length]));
            Counters.Items.Add(counterItem);
            DISystemMonitorEvents_OnCounterAddedEventHandler handler = OnCounterAdded;
            if (handler != null)
            {
                handler(this, new DISystemMonitorEvents_OnCounterAddedEvent());
            }
        }

        /// <summary>
        /// Removes every counter.
        /// </summary>
        public void Reset()
        {
            for (int i = Counters.Count; i > 0; i--)
            {
                Counters.Remove(i);
                DISystemMonitorEvents_OnCounterDeletedEventHandler handler = OnCounterDeleted;
                if (handler != null)
                {
                    handler(this, new DISystemMonitorEvents_OnCounterDeletedEvent());
                }
            }
        }

        public void ClearData()
        {
            foreach (CounterItem item in Counters.Items)
            {
                item.Value = 0;
            }
        }

        /// <summary>
        /// The properties dialog has no stand-in.
        /// </summary>
        public void DisplayProperties()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _sampleTimer.Dispose();
                foreach (CounterItem item in Counters.Items)
                {
                    item.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void CollectSample()
        {
            foreach (CounterItem item in Counters.Items)
            {
                item.Sample();
            }
            EventHandler handler = OnSampleCollected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private class CounterItem : ICounterItem, IDisposable
        {
            private PerformanceCounter _counter;

            public CounterItem(string path, uint color)
            {
                Path = path;
                Color = color;
                try
                {
                    // \\machine\category(instance)\counter
                    string[] parts = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    string category = parts[parts.Length - 2];
                    string instance = string.Empty;
                    int open = category.IndexOf('(');
                    if (open > 0 && category.EndsWith(")"))
                    {
                        instance = category.Substring(open + 1, category.Length - open - 2);
                        category = category.Substring(0, open);
                    }
                    _counter = new PerformanceCounter(category, parts[parts.Length - 1], instance, true);
                }
                catch (Exception)
                {
                    _counter = null;
                }
            }

            public string Path { get; private set; }
            public uint Color { get; private set; }
            public double Value { get; set; }

            public void Sample()
            {
                try
                {
                    Value = _counter == null ? 0 : _counter.NextValue();
                }
                catch (Exception)
                {
                    Value = 0;
                }
            }

            public void Dispose()
            {
                if (_counter != null)
                {
                    _counter.Dispose();
                }
            }
        }
    }
}
