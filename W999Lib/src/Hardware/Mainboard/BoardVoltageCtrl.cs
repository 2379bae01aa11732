/*
 * A board voltage set through the Super I/O's voltage regulator register: 0 is Auto, n is the base
 * voltage plus n steps of 10 mV. Its reading is the matching Super I/O voltage (8 mV steps).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace W999Lib.Hardware.Mainboard
{
    public class BoardVoltageCtrl : VoltageCtrl
    {
        const double Step = 0.01;
        readonly byte _register, _monitorRegister;
        readonly double _base;
        readonly int _minStep, _maxStep;

        public BoardVoltageCtrl(string name, byte register, double baseVoltage, int minStep, int maxStep, byte monitorRegister)
            : base(name, ControlMode.Default, true)
        {
            _register = register;
            _base = baseVoltage;
            _minStep = minStep;
            _maxStep = maxStep;
            _monitorRegister = monitorRegister;
            byte value = SuperIO.Read(register);
            var setting = new VoltageSetting { Target = value == 0 ? 0 : _base + value * Step };
            Default = setting;
            Load(setting);
        }

        protected override IEnumerable<double> TargetValues(ControlMode mode)
        {
            return new[] { 0.0 }.Concat(Enumerable.Range(_minStep, _maxStep - _minStep + 1).Select(i => _base + i * Step));
        }

        protected override bool Write(VoltageSetting setting)
        {
            int value = setting.Target == 0 ? 0 : (int)Math.Round((setting.Target - _base) / Step);
            if (value != 0 && (value < _minStep || value > _maxStep))
                return false;
            return SuperIO.Write(_register, (byte)value);
        }

        protected override double ReadMonitor() => SuperIO.Read(_monitorRegister) * 0.008;
    }
}
