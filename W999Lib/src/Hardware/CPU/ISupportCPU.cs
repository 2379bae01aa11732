/*
 * The CPU as the view models see it: identity, ratio ranges and settings, monitors and voltage
 * controls.
 */
using System.Collections.Generic;

namespace W999Lib.Hardware.CPU
{
    /// <summary>
    /// Current reads the hardware, Default gives the values read at start, Profile the values of
    /// the loaded profile.
    /// </summary>
    public enum ValueType
    {
        Current,
        Default,
        Profile,
    }

    public interface ISupportCPU
    {
        CPUID[][] CPUIDs { get; }
        int CoreCount { get; }
        int ThreadCount { get; }
        GenericCPU GenericCPU { get; }
        int TjMax { get; }
        /// <summary>Lowest, highest settable and highest default turbo core ratio.</summary>
        int[] CoreRatioRange { get; }
        /// <summary>Lowest and highest settable mesh ratio.</summary>
        int[] MeshRatioRange { get; }
        int[] Multipliers { get; }
        float BusClock { get; }
        float[] CoreClocks { get; }
        float[] CoreVoltages { get; }
        int[] CoreTemperatures { get; }
        float MeshClock { get; }
        bool IsSupportOC { get; }
        /// <summary>1 when only one ratio for all cores can be set.</summary>
        int CoreRatioStage { get; }
        List<IVoltageCtrl> VoltageControls { get; }
        void UpdateMonitor();
        bool GetCoreRatios(out List<int> ratios, ValueType valueType);
        bool GetMeshRatio(out int ratio, ValueType valueType);
        bool SetCoreRatios(List<int> ratios);
        bool SetMeshRatio(int ratio);
    }

    public class GenericCPU
    {
        /// <summary>Package TDP in watts.</summary>
        public float MaxTDP { get; internal set; }
    }
}
