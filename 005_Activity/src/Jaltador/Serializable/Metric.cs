/*
 * A named metric whose value is always stored as a string, with typed access through T and
 * conversion to and from the portal's WCFMetric. Name and unit are also stored as enum-name
 * strings and parsed on read. The subclasses fix a unit, start at zero and add small helpers for
 * counts, distances, percentages and times. TimeMetric keeps float seconds but sends a TimeSpan
 * string to the portal. The WCF constructor turns such strings back into whole seconds.
 */
using System;
using System.Globalization;
using General.Badges;
using General.Utilities;
using Jaltador.Serializable;
using JetBrains.Annotations;
using Metrics;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using OBTENEX.Portal.Contract.WCFModels;

namespace Jaltador.Serializable
{
    [System.Serializable]
    public class Metric<T> : IMetric where T : IConvertible
    {
        [SerializeField] 
        private string _name;
        [SerializeField]
        private string _unit;
        [SerializeField]
        private string _value;

        public Metric()
        {
            
        }
        
        public Metric(MetricID name, MetricUnit unit = MetricUnit.None)
        {
            Name  = name;
            Unit  = unit;
            Value = null;
        }
        
        public Metric(WCFMetric wcf)
        {
            // A null WCF metric leaves the name, unit and value strings unset.
            if (wcf == null) 
                return;
            
            _name = wcf.Name;
            Unit  = MetricUnitHelper.FromWcfToMetricUnit(wcf.Unit);
            switch (Unit)
            {
                // WCF gives times in string format, but we want seconds so convert to double as string
                case MetricUnit.Time:
                    // Time values arrive as TimeSpan text and are rounded up to whole seconds, so
                    // "00:01:05.2" becomes "66".
                    double totalSeconds = TimeSpan.Parse(wcf.Value).TotalSeconds;
                    double roundedUp    = Math.Ceiling(totalSeconds);
                    _value              = roundedUp.ToString(CultureInfo.InvariantCulture);
                    break;
                default:
                    _value = wcf.Value;
                    break;
            }
        }
        
        public WCFMetric ToWCF()
        {
            WCFMetric wcf = new WCFMetric
            {
                Name     = _name,
                Value    = GetValueForWCF(),
                Unit     = Unit.ToWcfString(),
                ValueMax = null
            };

            return wcf;
        }
        
        public Metrics.MetricID Name
        {
            get => ConvertNoThrow.ToEnum(_name, MetricID.None, true);
            private set => _name = value.ToString();
        }

        public Metrics.MetricUnit Unit
        {
            get => ConvertNoThrow.ToEnum(_unit, MetricUnit.None, true);
            private set => _unit = value.ToString();
        }

        public string Value
        {
            get => _value;
            set => _value = value;
        }
        
        /// <summary>
        /// The setter writes with invariant culture, so 1.5f is stored as "1.5"; the getter
        /// converts back through ConvertToValueTyped.
        /// </summary>
        public T ValueTyped
        {
            get => ConvertToValueTyped(_value);
            set => _value = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// TimeMetric overrides this to send TimeSpan text instead of seconds.
        /// </summary>
        protected virtual string GetValueForWCF()
        {
            return _value;
        }
        
        public override string ToString()
        {
            return $"{Name}: {Value}";
        }
        
        /// <summary>
        /// Null or empty gives default(T), and enums parse by name ignoring case. A float string
        /// containing a comma is parsed with the fr-CA culture, so "1,5" gives 1.5. Anything else
        /// uses invariant culture, and any exception is logged and yields default(T).
        /// </summary>
        private T ConvertToValueTyped(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(_value))
                    return default;

                // Special case for enums
                if (typeof(T).IsEnum && Enum.TryParse(typeof(T), _value, true, out object enumValue))
                    return (T)enumValue;
                
                // Special case for floats
                if (typeof(T) == typeof(float) && value.Contains(','))
                    return (T)Convert.ChangeType(_value, typeof(T), new CultureInfo("fr-CA"));
                
                return (T)Convert.ChangeType(_value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Debug.LogError($"{GetType()} failed to convert {typeof(T)} - {value}: {e}");
                return default;
            }
        }
    }
    
        
    /// <summary>
    /// Float distance in meters; Increment reads the current value, adds to it and rewrites the
    /// string.
    /// </summary>
    [System.Serializable]
    public class DistanceMetric : Metric<float>
    {
        public DistanceMetric()
        {
            ValueTyped = 0;
        }
        public DistanceMetric(Metrics.MetricID name) : base(name, MetricUnit.Meters)
        {
            ValueTyped = 0;
        }
        
        public void Increment(float amount)
        {
            ValueTyped += amount;
        }
    }

    /// <summary>
    /// Integer count with no unit; each change goes through ValueTyped and rewrites the stored
    /// string.
    /// </summary>
    [System.Serializable]
    public class IntMetric : Metric<int>
    {
        public IntMetric()
        {
            ValueTyped = 0;
        }
        public IntMetric(Metrics.MetricID name) : base(name, MetricUnit.None)
        {
            ValueTyped = 0;
        }
        
        public void Increment()
        {
            ValueTyped++;
        }

        public void AddToValue(int numAdded)
        {
            ValueTyped += numAdded;
        }

        public void SetValue(int val)
        {
            ValueTyped = val;
        }
    }
    
    /// <summary>
    /// Float fraction with the PercentMax1 unit, starting at 0.
    /// </summary>
    [System.Serializable]
    public class PercentMetric : Metric<float>
    {
        public PercentMetric()
        {
            ValueTyped = 0;
        }
        public PercentMetric(Metrics.MetricID name) : base(name, MetricUnit.PercentMax1)
        {
            ValueTyped = 0;
        }
    }
    
    [System.Serializable]
    public class TimeMetric: Metric<float>
    {
        public TimeMetric()
        {
            ValueTyped = 0;
        }

        public TimeMetric(Metrics.MetricID name) : base(name, MetricUnit.Time)
        {
            ValueTyped = 0;
        }

        /// <summary>
        /// Converts between the stored float seconds and a TimeSpan.
        /// </summary>
        public TimeSpan ValueAsTimeSpan
        {
            get => TimeSpan.FromSeconds(ValueTyped);
            set => ValueTyped = (float)value.TotalSeconds;
        }

        /// <summary>
        /// Sends 90 seconds as "00:01:30", which the Metric(WCFMetric) constructor reads back as
        /// 90.
        /// </summary>
        protected override string GetValueForWCF()
        {
            return ValueAsTimeSpan.ToString();
        }
    }
}
