/*
 * One voltage control. Its lists are strings such as "Auto" or "1.250 V"; the UI writes its choice
 * into VoltageUI, OffsetUI and IsOverrideUI, and Apply writes that choice to the hardware. Default
 * is the state read at start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace W999Lib.Hardware
{
    /// <summary>
    /// The mode of a control (what it offers) or of a list (which values it holds).
    /// </summary>
    public enum ControlMode
    {
        Default,
        AdaptiveTarget,
        OverrideTarget,
        AdaptiveOffset,
        Override,
    }

    public interface IVoltageCtrl
    {
        string Name { get; }
        ControlMode ControlMode { get; }
        List<string> GetItems(ControlMode mode);
        int GetItemsIndex(ControlMode mode, bool isDefault = false);
        string VoltageUI { get; set; }
        string OffsetUI { get; set; }
        bool IsOverride { get; }
        bool IsOverrideUI { get; set; }
        bool IsSupportMonitor { get; }
        bool IsMonitoring { get; set; }
        string Monitor { get; }
        event EventHandler<string> MonitorChanged;
        bool Apply();
    }

    /// <summary>
    /// A control's state: a target voltage (0 = Auto), an offset, and override or adaptive.
    /// </summary>
    public struct VoltageSetting
    {
        public double Target;
        public double Offset;
        public bool IsOverride;
    }

    public abstract class VoltageCtrl : IVoltageCtrl
    {
        public const string Auto = "Auto";

        Timer _monitorTimer;
        string _monitor;

        protected VoltageCtrl(string name, ControlMode controlMode, bool isSupportMonitor)
        {
            Name = name;
            ControlMode = controlMode;
            IsSupportMonitor = isSupportMonitor;
        }

        public string Name { get; }
        public ControlMode ControlMode { get; }
        public bool IsSupportMonitor { get; }
        public event EventHandler<string> MonitorChanged;

        /// <summary>The state read at start.</summary>
        public VoltageSetting Default { get; protected set; }
        /// <summary>The state last applied or loaded.</summary>
        public VoltageSetting Current { get; protected set; }

        public string VoltageUI { get; set; }
        public string OffsetUI { get; set; }
        public bool IsOverride => Current.IsOverride;
        public bool IsOverrideUI { get; set; }

        /// <summary>Target values of a list, in volts; "Auto" (0) comes first.</summary>
        protected abstract IEnumerable<double> TargetValues(ControlMode mode);
        protected virtual IEnumerable<double> OffsetValues() => Enumerable.Empty<double>();
        /// <summary>Writes the state; true when the hardware took it.</summary>
        protected abstract bool Write(VoltageSetting setting);
        /// <summary>The voltage now measured, in volts.</summary>
        protected virtual double ReadMonitor() => 0;

        public static string Format(double volt) => volt == 0 ? Auto : volt.ToString("0.000", CultureInfo.InvariantCulture) + " V";
        public static string FormatOffset(double volt) => volt.ToString("+0.000;-0.000;+0.000", CultureInfo.InvariantCulture) + " V";

        public static double Parse(string text)
        {
            if (string.IsNullOrEmpty(text) || text == Auto)
                return 0;
            return double.Parse(text.Replace(" V", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public List<string> GetItems(ControlMode mode)
        {
            if (mode == ControlMode.AdaptiveOffset)
                return OffsetValues().Select(FormatOffset).ToList();
            return TargetValues(mode).Select(Format).ToList();
        }

        /// <summary>
        /// The index of the default or current value in the list of that mode, or of the nearest
        /// value when the list does not hold it.
        /// </summary>
        public int GetItemsIndex(ControlMode mode, bool isDefault = false)
        {
            VoltageSetting setting = isDefault ? Default : Current;
            bool isOffset = mode == ControlMode.AdaptiveOffset;
            List<double> values = (isOffset ? OffsetValues() : TargetValues(mode)).ToList();
            double value = isOffset ? setting.Offset : setting.Target;
            int index = 0;
            for (int i = 1; i < values.Count; i++)
            {
                if (Math.Abs(values[i] - value) < Math.Abs(values[index] - value))
                    index = i;
            }
            return index;
        }

        /// <summary>Writes the UI's choice; the control keeps it as current when the write succeeds.</summary>
        public bool Apply()
        {
            var setting = new VoltageSetting
            {
                Target = Parse(VoltageUI),
                Offset = IsOverrideUI ? 0 : Parse(OffsetUI),
                IsOverride = IsOverrideUI,
            };
            if (!Write(setting))
                return false;
            Current = setting;
            return true;
        }

        /// <summary>Sets current and UI state together, as a loaded profile does.</summary>
        public void Load(VoltageSetting setting)
        {
            Current = setting;
            VoltageUI = Format(setting.Target);
            OffsetUI = FormatOffset(setting.Offset);
            IsOverrideUI = setting.IsOverride;
        }

        public string Monitor => _monitor;

        /// <summary>While on, the measured voltage is read at once and then every second.</summary>
        public bool IsMonitoring
        {
            get { return _monitorTimer != null; }
            set
            {
                if (!IsSupportMonitor || value == IsMonitoring)
                    return;
                if (value)
                    _monitorTimer = new Timer(_ => UpdateMonitor(), null, 0, 1000);
                else
                {
                    _monitorTimer.Dispose();
                    _monitorTimer = null;
                }
            }
        }

        public void UpdateMonitor()
        {
            string monitor = ReadMonitor().ToString("0.000", CultureInfo.InvariantCulture) + " V";
            if (monitor == _monitor)
                return;
            _monitor = monitor;
            MonitorChanged?.Invoke(this, monitor);
        }
    }
}
