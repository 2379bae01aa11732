/*
 * The board as the view models see it: its voltage controls, its monitors, and the hardware tree
 * whose sub-hardware (the Super I/O chip) re-reads the monitors on Update.
 */
using System;
using System.Collections.Generic;

namespace W999Lib.Hardware.Mainboard
{
    public interface IMainboard
    {
        List<IVoltageCtrl> VoltageControls { get; }
        List<Sensor> VoltageMonitors { get; }
        List<Sensor> TemperatureMonitors { get; }
        List<Sensor> FanMonitors { get; }
        Hardware Mainboard { get; }
    }

    /// <summary>A piece of hardware; Update re-reads its sensors.</summary>
    public class Hardware
    {
        public Hardware(string name, params Hardware[] subHardware)
        {
            Name = name;
            SubHardware = subHardware;
        }

        public string Name { get; }
        public Hardware[] SubHardware { get; }

        public virtual void Update()
        {
            foreach (Hardware hardware in SubHardware)
                hardware.Update();
        }
    }

    public class Sensor
    {
        readonly string _format;

        public Sensor(string name, string format)
        {
            Name = name;
            _format = format;
        }

        public string Name { get; }
        public float Value { get; private set; }
        public string ValueText => string.Format(System.Globalization.CultureInfo.InvariantCulture, _format, Value);
        public event EventHandler ValueChanged;

        internal void Set(float value)
        {
            Value = value;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
