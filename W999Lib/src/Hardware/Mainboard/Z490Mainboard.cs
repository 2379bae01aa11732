/*
 * The Z490 board: the Super I/O monitor and the DRAM and PCH voltage controls.
 */
using System.Collections.Generic;

namespace W999Lib.Hardware.Mainboard
{
    public class Z490Mainboard : IMainboard
    {
        public Z490Mainboard()
        {
            var superIO = new SuperIO();
            Mainboard = new Hardware("Z490", superIO);
            VoltageMonitors = superIO.Voltages;
            TemperatureMonitors = superIO.Temperatures;
            FanMonitors = superIO.Fans;
            VoltageControls = new List<IVoltageCtrl>
            {
                new BoardVoltageCtrl("DRAM Voltage", 0x40, 1.0, 10, 60, 0x24),
                new BoardVoltageCtrl("PCH Voltage", 0x41, 0.9, 5, 30, 0x25),
            };
        }

        public List<IVoltageCtrl> VoltageControls { get; }
        public List<Sensor> VoltageMonitors { get; }
        public List<Sensor> TemperatureMonitors { get; }
        public List<Sensor> FanMonitors { get; }
        public Hardware Mainboard { get; }
    }
}
