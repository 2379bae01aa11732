/*
 * An Intel desktop CPU read and set through Ring0: per-core turbo ratios (TURBO_RATIO_LIMIT holds
 * eight ratio groups, TURBO_RATIO_LIMIT1 the active-core count of each), the mesh ratio
 * (RING_RATIO_LIMIT), monitors (PERF_STATUS, THERM_STATUS, RING_PERF_STATUS) and the voltage domains
 * of the overclocking mailbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyNetLibrary.WinRing0;

namespace W999Lib.Hardware.CPU
{
    /// <summary>
    /// No MSR read in the constructor has its result checked, so a failed read leaves zeros in the
    /// values built from it.
    /// </summary>
    public class IntelCPU : ISupportCPU
    {
        /// <summary>
        /// TURBO_RATIO_LIMIT and TURBO_RATIO_LIMIT1 each hold eight 8-bit fields, with group g at
        /// bits 8g+7:8g.
        /// </summary>
        const int RatioGroups = 8;

        readonly List<int> _defaultCoreRatios;
        readonly int _defaultMeshRatio;

        public IntelCPU(CPUID cpuid)
        {
            // Only one CPUID, the one passed in, is kept, as a single package with a single entry.
            CPUIDs = new[] { new[] { cpuid } };

            rdmsr(MSRRegisters.CORE_THREAD_COUNT, out uint eax, out _);
            // The low 16 bits hold the thread count and the next 16 the core count. CoreCount must
            // be set before GetCoreRatios runs below.
            ThreadCount = (int)(eax & 0xFFFF);
            CoreCount = (int)(eax >> 16);

            rdmsr(MSRRegisters.IA32_TEMPERATURE_TARGET, out eax, out _);
            // TjMax comes from bits 23:16.
            TjMax = (int)((eax >> 16) & 0xFF);

            rdmsr(MSRRegisters.PACKAGE_POWER_SKU_UNIT, out uint unit, out _);
            rdmsr(MSRRegisters.PACKAGE_POWER_SKU, out eax, out _);
            // The SKU's bits 14:0 are divided by 2 to the power of the unit's bits 3:0. Example: a
            // raw 1000 with unit 3 gives 125 W.
            GenericCPU = new GenericCPU { MaxTDP = (eax & 0x7FFF) / (float)(1 << (int)(unit & 0xF)) };

            Ring0.CPUID(0x16, out _, out _, out uint bus, out _);
            // A zero ECX from leaf 0x16 falls back to 100, so the clocks built from BusClock are
            // not zeroed by a missing leaf.
            BusClock = bus != 0 ? bus : 100;

            rdmsr(MSRRegisters.PLATFORM_INFO, out eax, out uint edx);
            // PLATFORM_INFO bit 28 set allows eight ratio stages; otherwise the stage is 1.
            CoreRatioStage = (eax & (1u << 28)) != 0 ? RatioGroups : 1;
            // The defaults are read here, before any write, and GetCoreRatios and GetMeshRatio
            // later return them for ValueType.Default.
            GetCoreRatios(out _defaultCoreRatios, ValueType.Current);
            GetMeshRatio(out _defaultMeshRatio, ValueType.Current);
            // Only bits 14:8 of this read are used, as the lower bound of MeshRatioRange.
            rdmsr(MSRRegisters.RING_RATIO_LIMIT, out uint ring, out _);

            bool isCapable = OCMailbox.Request(OCMailbox.ReadCapability, OCMailbox.DomainCore, 0, out uint capability) == OverclockingMailboxCompletionCodes.PASS;
            // Overclocking counts as supported only when the mailbox answers PASS with capability
            // bit 8 set. Bits 7:0 give the highest settable ratio; without an answer, the highest
            // default ratio is used instead.
            IsSupportOC = isCapable && (capability & 0x100) != 0;
            int coreMax = isCapable ? (int)(capability & 0xFF) : _defaultCoreRatios.Max();
            int meshMax = OCMailbox.Request(OCMailbox.ReadCapability, OCMailbox.DomainRing, 0, out capability) == OverclockingMailboxCompletionCodes.PASS
                ? (int)(capability & 0xFF) : _defaultMeshRatio;
            // [0] is PLATFORM_INFO EDX bits 15:8, [1] is the settable maximum, and [2] is the
            // current highest turbo ratio. UpdateMonitor and SetCoreRatios both refresh [2].
            CoreRatioRange = new[] { (int)((edx >> 8) & 0xFF), coreMax, _defaultCoreRatios.Max() };
            MeshRatioRange = new[] { (int)((ring >> 8) & 0x7F), meshMax };

            // Create returns null for domains the mailbox does not answer, and those are filtered
            // out, so the list can hold fewer than three controls.
            VoltageControls = new[]
            {
                CpuVoltageCtrl.Create("CPU Core", OCMailbox.DomainCore, ControlMode.Override, true),
                CpuVoltageCtrl.Create("CPU Cache", OCMailbox.DomainRing, ControlMode.AdaptiveOffset),
                CpuVoltageCtrl.Create("System Agent", OCMailbox.DomainSystemAgent, ControlMode.AdaptiveOffset),
            }.Where(c => c != null).Cast<IVoltageCtrl>().ToList();

            // These arrays must exist before UpdateMonitor fills them.
            CoreClocks = new float[CoreCount];
            CoreVoltages = new float[CoreCount];
            CoreTemperatures = new int[CoreCount];
            UpdateMonitor();
        }

        public CPUID[][] CPUIDs { get; }
        public int CoreCount { get; }
        public int ThreadCount { get; }
        public GenericCPU GenericCPU { get; }
        public int TjMax { get; }
        public int[] CoreRatioRange { get; }
        public int[] MeshRatioRange { get; }
        /// <summary>
        /// This holds one element, which UpdateMonitor overwrites with the current ratio.
        /// </summary>
        public int[] Multipliers { get; } = new int[1];
        public float BusClock { get; }
        public float[] CoreClocks { get; }
        public float[] CoreVoltages { get; }
        public int[] CoreTemperatures { get; }
        public float MeshClock { get; private set; }
        public bool IsSupportOC { get; }
        public int CoreRatioStage { get; }
        public List<IVoltageCtrl> VoltageControls { get; }

        /// <summary>The ratios of the loaded profile; null until one is loaded.</summary>
        internal List<int> ProfileCoreRatios { get; set; }
        internal int? ProfileMeshRatio { get; set; }

        static bool rdmsr(MSRRegisters register, out uint eax, out uint edx) => Ring0.Rdmsr((uint)register, out eax, out edx);

        /// <summary>
        /// Ring0 reads the processor it runs on, so every core shows the package's readings.
        /// </summary>
        public void UpdateMonitor()
        {
            rdmsr(MSRRegisters.IA32_PERF_STATUS, out uint eax, out uint edx);
            // PERF_STATUS gives the ratio in bits 15:8 and the voltage in bits 47:32, in units of
            // 1/8192 V.
            Multipliers[0] = (int)((eax >> 8) & 0xFF);
            float voltage = (edx & 0xFFFF) / 8192f;
            rdmsr(MSRRegisters.IA32_THERM_STATUS_MSR, out uint therm, out _);
            // Bit 31 marks the reading valid, and bits 22:16 hold the distance below TjMax.
            // Example: TjMax 100 with a readout of 35 gives 65; an invalid reading gives 0.
            int temperature = (therm & 0x80000000u) != 0 ? TjMax - (int)((therm >> 16) & 0x7F) : 0;
            for (int i = 0; i < CoreCount; i++)
            {
                CoreClocks[i] = Multipliers[0] * BusClock;
                CoreVoltages[i] = voltage;
                CoreTemperatures[i] = temperature;
            }

            rdmsr(MSRRegisters.RING_PERF_STATUS, out eax, out _);
            // The mesh clock is the ring ratio in bits 6:0 times BusClock.
            MeshClock = (eax & 0x7F) * BusClock;
            if (GetCoreRatios(out List<int> ratios, ValueType.Current))
                CoreRatioRange[2] = ratios.Max();
        }

        /// <summary>One ratio a core: core i runs at the ratio of the first group for i + 1 or more active cores.</summary>
        public bool GetCoreRatios(out List<int> ratios, ValueType valueType)
        {
            switch (valueType)
            {
                case ValueType.Default:
                    ratios = new List<int>(_defaultCoreRatios);
                    return true;
                case ValueType.Profile:
                    ratios = ProfileCoreRatios == null ? null : new List<int>(ProfileCoreRatios);
                    return ratios != null;
            }

            // The list is zero-filled first, so a failed read returns false with CoreCount zeros.
            ratios = Enumerable.Repeat(0, CoreCount).ToList();
            if (!rdmsr(MSRRegisters.TURBO_RATIO_LIMIT, out uint ratioLow, out uint ratioHigh)
                || !rdmsr(MSRRegisters.TURBO_RATIO_LIMIT1, out uint countLow, out uint countHigh))
                return false;
            // EDX and EAX are joined into one 64-bit value, so group g sits at bits 8g+7:8g.
            ulong groupRatios = (ulong)ratioHigh << 32 | ratioLow, groupCounts = (ulong)countHigh << 32 | countLow;
            for (int core = 0; core < CoreCount; core++)
            {
                int group = 0;
                // Core i takes the first group whose count reaches i + 1, or the last group if
                // none does. Example: counts 2, 4 and ratios 53, 52 give core 0 ratio 53 and core
                // 2 ratio 52.
                while (group < RatioGroups - 1 && (int)((groupCounts >> (group * 8)) & 0xFF) < core + 1)
                    group++;
                ratios[core] = (int)((groupRatios >> (group * 8)) & 0xFF);
            }
            return true;
        }

        public bool GetMeshRatio(out int ratio, ValueType valueType)
        {
            switch (valueType)
            {
                case ValueType.Default:
                    ratio = _defaultMeshRatio;
                    return true;
                case ValueType.Profile:
                    // With no profile loaded, this gives 0 and false.
                    ratio = ProfileMeshRatio ?? 0;
                    return ProfileMeshRatio.HasValue;
            }
            bool isRead = rdmsr(MSRRegisters.RING_RATIO_LIMIT, out uint eax, out _);
            // The mesh ratio is bits 6:0 of RING_RATIO_LIMIT.
            ratio = (int)(eax & 0x7F);
            return isRead;
        }

        /// <summary>
        /// Each run of equal ratios becomes a group; more than eight groups, or a ratio out of range,
        /// writes nothing.
        /// </summary>
        public bool SetCoreRatios(List<int> ratios)
        {
            // The list needs one ratio per core, each within CoreRatioRange[0] to [1], or nothing
            // is written.
            if (ratios.Count != CoreCount || ratios.Any(r => r < CoreRatioRange[0] || r > CoreRatioRange[1]))
                return false;

            ulong groupRatios = 0, groupCounts = 0;
            int group = 0;
            for (int core = 0; core < CoreCount; core++)
            {
                // A group closes at the last core of each run of equal ratios. Example: six cores
                // at 54, 54, 53, 53, 53, 52 give the groups (54, 2), (53, 5) and (52, 6).
                if (core + 1 < CoreCount && ratios[core + 1] == ratios[core])
                    continue;
                // A ninth run returns false before either MSR is written.
                if (group == RatioGroups)
                    return false;
                groupRatios |= (ulong)ratios[core] << (group * 8);
                groupCounts |= (ulong)(core + 1) << (group * 8);
                group++;
            }
            // The unused groups repeat the last ratio with the full core count, so every field
            // holds a valid group.
            for (; group < RatioGroups; group++)
            {
                groupRatios |= (ulong)ratios[CoreCount - 1] << (group * 8);
                groupCounts |= (ulong)CoreCount << (group * 8);
            }

            // Counts are written before ratios. If the ratio write fails, the new counts are
            // already in place.
            if (!Ring0.Wrmsr((uint)MSRRegisters.TURBO_RATIO_LIMIT1, (uint)groupCounts, (uint)(groupCounts >> 32))
                || !Ring0.Wrmsr((uint)MSRRegisters.TURBO_RATIO_LIMIT, (uint)groupRatios, (uint)(groupRatios >> 32)))
                return false;
            // After both writes succeed, CoreRatioRange[2] follows the new highest ratio.
            CoreRatioRange[2] = ratios.Max();
            return true;
        }

        public bool SetMeshRatio(int ratio)
        {
            if (ratio < MeshRatioRange[0] || ratio > MeshRatioRange[1]
                || !rdmsr(MSRRegisters.RING_RATIO_LIMIT, out uint eax, out uint edx))
                return false;
            // Only bits 6:0 change; the other bits of EAX and all of EDX are written back as they
            // were read.
            return Ring0.Wrmsr((uint)MSRRegisters.RING_RATIO_LIMIT, (eax & ~0x7Fu) | (uint)ratio, edx);
        }
    }
}
