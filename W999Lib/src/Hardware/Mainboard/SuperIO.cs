/*
 * The board's Super I/O hardware monitor, reached through its index and data ports (0x295, 0x296):
 * voltages in 8 mV steps, temperatures in degrees C, fan speeds as 16-bit RPM, and the voltage
 * regulator registers of the board's DRAM and PCH controls.
 */
using System.Collections.Generic;
using MyNetLibrary.WinRing0;

namespace W999Lib.Hardware.Mainboard
{
    public class SuperIO : Hardware
    {
        const ushort IndexPort = 0x295, DataPort = 0x296;

        readonly List<(Sensor sensor, byte register, float scale)> _voltages = new List<(Sensor, byte, float)>();
        readonly List<(Sensor sensor, byte register)> _temperatures = new List<(Sensor, byte)>();
        readonly List<(Sensor sensor, byte register)> _fans = new List<(Sensor, byte)>();

        public SuperIO() : base("Super I/O")
        {
            addVoltage("CPU VCore", 0x20, 1);
            addVoltage("VCCIO", 0x21, 1);
            addVoltage("VCCSA", 0x22, 1);
            addVoltage("+3.3V", 0x23, 2);
            addVoltage("DRAM", 0x24, 1);
            addVoltage("PCH", 0x25, 1);
            addTemperature("System", 0x27);
            addTemperature("CPU", 0x28);
            addTemperature("VRM", 0x29);
            addFan("CPU Fan", 0x30);
            addFan("System Fan", 0x32);
        }

        public List<Sensor> Voltages { get; } = new List<Sensor>();
        public List<Sensor> Temperatures { get; } = new List<Sensor>();
        public List<Sensor> Fans { get; } = new List<Sensor>();

        void addVoltage(string name, byte register, float scale)
        {
            var sensor = new Sensor(name, "{0:0.000} V");
            _voltages.Add((sensor, register, scale));
            Voltages.Add(sensor);
        }

        void addTemperature(string name, byte register)
        {
            var sensor = new Sensor(name, "{0:0} °C");
            _temperatures.Add((sensor, register));
            Temperatures.Add(sensor);
        }

        void addFan(string name, byte register)
        {
            var sensor = new Sensor(name, "{0:0} RPM");
            _fans.Add((sensor, register));
            Fans.Add(sensor);
        }

        public static byte Read(byte register)
        {
            Ring0.WriteIoPort(IndexPort, register);
            return Ring0.ReadIoPort(DataPort);
        }

        public static bool Write(byte register, byte value)
        {
            return Ring0.WriteIoPort(IndexPort, register) && Ring0.WriteIoPort(DataPort, value);
        }

        public override void Update()
        {
            foreach (var (sensor, register, scale) in _voltages)
                sensor.Set(Read(register) * 0.008f * scale);
            foreach (var (sensor, register) in _temperatures)
                sensor.Set((sbyte)Read(register));
            foreach (var (sensor, register) in _fans)
                sensor.Set(Read(register) << 8 | Read((byte)(register + 1)));
        }
    }
}
