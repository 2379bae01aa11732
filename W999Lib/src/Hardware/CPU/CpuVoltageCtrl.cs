/*
 * A CPU voltage domain driven through the overclocking mailbox: its voltage-frequency point holds a
 * ratio, a target voltage (bits 19:8, 1/1024 V, 0 = Auto), override mode (bit 20) and a signed
 * offset (bits 31:21, 1/1024 V).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyNetLibrary.WinRing0;

namespace W999Lib.Hardware.CPU
{
    /// <summary>
    /// Instances come only from Create, which reads the domain's state before the control is used.
    /// </summary>
    public class CpuVoltageCtrl : VoltageCtrl
    {
        readonly uint _domain;
        /// <summary>
        /// This is bits 7:0 of the word read in Create. Write puts it back unchanged, so a voltage
        /// write keeps the domain's ratio.
        /// </summary>
        uint _ratio;

        CpuVoltageCtrl(string name, uint domain, ControlMode mode, bool isSupportMonitor)
            : base(name, mode, isSupportMonitor)
        {
            _domain = domain;
        }

        /// <summary>Null when the mailbox does not answer for the domain.</summary>
        public static CpuVoltageCtrl Create(string name, uint domain, ControlMode mode, bool isSupportMonitor = false)
        {
            // A completion code other than PASS, or null when Ring0 cannot reach the mailbox,
            // gives null. IntelCPU drops such controls.
            if (OCMailbox.Request(OCMailbox.ReadVoltageFrequency, domain, 0, out uint data) != OverclockingMailboxCompletionCodes.PASS)
                return null;
            var ctrl = new CpuVoltageCtrl(name, domain, mode, isSupportMonitor) { _ratio = data & 0xFF };
            // Bits 31:21 form an 11-bit two's-complement field, so bit 10 set means negative.
            // Example: 0x7E0 - 0x800 = -32, which is -0.03125 V.
            int offset = (int)(data >> 21);
            if ((offset & 0x400) != 0)
                offset -= 0x800;
            var setting = new VoltageSetting
            {
                Target = ((data >> 8) & 0xFFF) / 1024.0,
                IsOverride = (data & (1u << 20)) != 0,
                Offset = offset / 1024.0,
            };
            // Default and Current both start from the hardware state, and Load also fills the UI
            // strings from it.
            ctrl.Default = setting;
            ctrl.Load(setting);
            return ctrl;
        }

        protected override IEnumerable<double> TargetValues(ControlMode mode)
        {
            // This gives 0 (Auto) first, then 73 values from 0.80 to 1.52 V in 0.01 V steps,
            // whatever the mode.
            return new[] { 0.0 }.Concat(Enumerable.Range(0, 73).Select(i => 0.8 + i * 0.01));
        }

        protected override IEnumerable<double> OffsetValues()
        {
            // 81 offsets from -0.200 to +0.200 V in 0.005 V steps.
            return Enumerable.Range(-40, 81).Select(i => i * 0.005);
        }

        protected override bool Write(VoltageSetting setting)
        {
            // Volts go back to 1/1024 V and are masked to 12 bits. Example: 1.25 V gives 1280,
            // which is 0x500.
            uint target = (uint)Math.Round(setting.Target * 1024) & 0xFFF;
            // The cast through int keeps the sign, and the 11-bit mask keeps its two's-complement
            // form. Example: -0.05 V rounds to -51, which gives 0x7CD, and Create decodes that
            // back to -51.
            uint offset = (uint)(int)Math.Round(setting.Offset * 1024) & 0x7FF;
            uint data = _ratio | target << 8 | (setting.IsOverride ? 1u << 20 : 0) | offset << 21;
            return OCMailbox.Request(OCMailbox.WriteVoltageFrequency, _domain, data, out _) == OverclockingMailboxCompletionCodes.PASS;
        }

        /// <summary>The core voltage now requested, from IA32_PERF_STATUS bits 47:32 (1/8192 V).</summary>
        protected override double ReadMonitor()
        {
            // The Rdmsr result is not checked; a failed read leaves edx 0 and shows 0 V.
            Ring0.Rdmsr((uint)MSRRegisters.IA32_PERF_STATUS, out _, out uint edx);
            return (edx & 0xFFFF) / 8192.0;
        }
    }
}
