/*
 * Profile slots 0 to 9, one file each in the data folder: the CPU's current core and mesh ratios
 * and each voltage control's current state. Loading a slot hands its ratios to the CPU (read back as
 * ValueType.Profile) and its voltages to the controls, ready to apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using W999Lib.Hardware;
using W999Lib.Hardware.CPU;
using ValueType = W999Lib.Hardware.CPU.ValueType;

namespace W999Lib.Models
{
    public class ELeetXProfile
    {
        static readonly Lazy<ELeetXProfile> _lazyInstance = new Lazy<ELeetXProfile>(() => new ELeetXProfile());

        public static ELeetXProfile Instance => _lazyInstance.Value;

        static string fileOf(int index) => "Profile" + index + ".txt";

        static IEnumerable<VoltageCtrl> voltageControls(ELeetXCtrl ctrl)
        {
            return ctrl.CPU.VoltageControls.Concat(ctrl.Mainboard.VoltageControls).OfType<VoltageCtrl>();
        }

        public bool IsProfileData(int index)
        {
            return File.Exists(AppData.PathOf(fileOf(index)));
        }

        public bool SaveProfile(int index)
        {
            ELeetXCtrl ctrl = ELeetXCtrl.Instance;
            if (!ctrl.IsInitialized)
                return false;
            var values = new Dictionary<string, string>();
            if (ctrl.CPU.GetCoreRatios(out List<int> ratios, ValueType.Current))
                values["Core"] = string.Join(",", ratios);
            if (ctrl.CPU.GetMeshRatio(out int mesh, ValueType.Current))
                values["Mesh"] = mesh.ToString();
            foreach (VoltageCtrl voltage in voltageControls(ctrl))
            {
                VoltageSetting s = voltage.Current;
                values["Voltage." + voltage.Name] = string.Join("|", s.Target.ToString(CultureInfo.InvariantCulture),
                    s.Offset.ToString(CultureInfo.InvariantCulture), s.IsOverride);
            }
            AppData.Write(fileOf(index), values);
            return true;
        }

        /// <summary>False for an empty slot, which changes nothing.</summary>
        public bool LoadProfile(int index)
        {
            ELeetXCtrl ctrl = ELeetXCtrl.Instance;
            if (!ctrl.IsInitialized || !IsProfileData(index))
                return false;
            Dictionary<string, string> values = AppData.Read(fileOf(index));
            if (ctrl.CPU is IntelCPU cpu)
            {
                if (values.TryGetValue("Core", out string core))
                    cpu.ProfileCoreRatios = core.Split(',').Select(int.Parse).ToList();
                if (values.TryGetValue("Mesh", out string mesh))
                    cpu.ProfileMeshRatio = int.Parse(mesh);
            }
            foreach (VoltageCtrl voltage in voltageControls(ctrl))
            {
                if (!values.TryGetValue("Voltage." + voltage.Name, out string text))
                    continue;
                string[] parts = text.Split('|');
                voltage.Load(new VoltageSetting
                {
                    Target = double.Parse(parts[0], CultureInfo.InvariantCulture),
                    Offset = double.Parse(parts[1], CultureInfo.InvariantCulture),
                    IsOverride = bool.Parse(parts[2]),
                });
            }
            return true;
        }
    }
}
