using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share.Scheduler.PerfCounters
{
    /// <summary>
    /// One condition of a performance counter schedule, for example "\Processor(_Total)\% Processor
    /// Time greater than or equal to 50.0 for 5 seconds". Value is the live reading and is not
    /// persisted; each new reading restarts or continues the time the condition has held.
    /// </summary>
    [DataContract]
    public class CounterInfo
    {
        private double _value;
        private DateTime? _heldSince;

        public CounterInfo()
        {
        }

        public CounterInfo(string counterPath, Expression expression, double trigger, int duration)
        {
            CounterPath = counterPath;
            Expression = expression;
            Trigger = trigger;
            Duration = duration;
        }

        #region Properties

        [DataMember]
        public string CounterPath { get; set; }

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (!IsMet(value))
                {
                    _heldSince = null;
                }
                else if (_heldSince == null)
                {
                    _heldSince = DateTime.Now;
                }
            }
        }

        [DataMember]
        public Expression Expression { get; set; }

        [DataMember]
        public double Trigger { get; set; }

        /// <summary>
        /// Seconds the condition must hold.
        /// </summary>
        [DataMember]
        public int Duration { get; set; }

        #endregion

        private bool IsMet(double value)
        {
            switch (Expression)
            {
                case Expression.LessThan: return value < Trigger;
                case Expression.GreaterThan: return value > Trigger;
                case Expression.GreaterThanEqual: return value >= Trigger;
                default: return value == Trigger;
            }
        }

        /// <summary>
        /// True once the readings have met the condition without a break for Duration seconds.
        /// </summary>
        internal bool IsSatisfied()
        {
            return _heldSince != null && DateTime.Now - _heldSince.Value >= TimeSpan.FromSeconds(Duration);
        }
    }

    /// <summary>
    /// The conditions of one schedule, found by counter path (case is ignored, as in Windows).
    /// </summary>
    [CollectionDataContract]
    public class CounterInfoList : List<CounterInfo>
    {
        public bool ContainsCounter(string counterPath)
        {
            return this[counterPath] != null;
        }

        /// <summary>
        /// Null for a path not in the list.
        /// </summary>
        public CounterInfo this[string counterPath]
        {
            get { return Find(c => string.Equals(c.CounterPath, counterPath, StringComparison.OrdinalIgnoreCase)); }
        }
    }
}
