/*
 * Reads the state of an LED sync utility from the 32-bit view of HKEY_LOCAL_MACHINE and starts or
 * closes that utility's program. Every query opens the registry key again, so each call sees the
 * current values. A missing key or value converts to 0 and reads as false. RunApp starts the
 * executable found through the stored InstallPath unless the registry status is already nonzero.
 * Called with false, it instead sends an exit menu command to the utility's window. Instance hands
 * out one lazily created object, though the public constructor still allows more.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace MyNetLibrary.JALNOVEX_Utility
{
    /// <summary>
    /// Members number from 0 upward, and that number becomes the first figure in a device sync
    /// value name, so reordering members changes which registry values are read.
    /// </summary>
    public enum LED_CTRL_TYPE
    {
        LCT_ACX = 0,
        LCT_ICX,
        LCT_ICX_GPU,
        LCT_ICX_POWER,
        LCT_ICX_MEMORY,
        LCT_ICX2,
        LCT_ICX2_SLI,
        LCT_CLC,
        LCT_DG7,
        LCT_MB,
        LCT_DIMM,
    };

    public class LEDSync
    {
        public static LEDSync Instance => _lazyInstance.Value;

        readonly string LED_SYNC_REG = @"Software\JALNOVEX\LED Sync";
        readonly string LED_SYNC_FILE = "LEDSync.exe";
        readonly string LED_SYNC_STATUS = "Status";

        /// <summary>
        /// For example, LCT_ICX_GPU (2) with index 1 yields the value name "Device(2, 1) Sync".
        /// </summary>
        readonly string DEVICE_SYNC_FORMAT = "Device({0}, {1}) Sync";

        public LEDSync()
        {
        }

        private static readonly Lazy<LEDSync> _lazyInstance = new Lazy<LEDSync>(() =>
        {
            return new LEDSync();
        });

        private bool getStatus()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(LED_SYNC_REG))
                {
                    // Convert.ToUInt32 turns null into 0, so an absent key or value gives false.
                    return Convert.ToUInt32(subKey?.GetValue(LED_SYNC_STATUS)) != 0;
                }
            }
        }
        private string getInstallPath()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(LED_SYNC_REG))
                {
                    // Convert.ToString turns null into an empty string, which RunApp treats as no
                    // install path.
                    return Convert.ToString(subKey?.GetValue("InstallPath"));
                }
            }
        }

        public bool GetStatus()
        {
            return getStatus();
        }

        public bool GetDeviceSync(LED_CTRL_TYPE type, uint index)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(LED_SYNC_REG))
                {
                    string key = string.Format(DEVICE_SYNC_FORMAT, Convert.ToUInt16(type), index);
                    return Convert.ToUInt32(subKey?.GetValue(key)) != 0;
                }
            }
        }

        public void RunApp(bool bRun = true)
        {
            // Starting is skipped while the status is nonzero; closing goes ahead whatever the
            // status.
            if (getStatus() && bRun)
                return;

            if (bRun)
            {
                string path_dir = "";
                string path = getInstallPath();

                if (string.IsNullOrEmpty(path))
                {
                    // With no install path, this relative path is resolved against the current
                    // directory, and WorkingDirectory stays empty.
                    path = $@"LEDSync\{LED_SYNC_FILE}";
                }
                else
                {
                    path_dir = path;
                    // No separator is inserted here, so the stored path must already end with one
                    // to form a valid file path.
                    path += LED_SYNC_FILE;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(path)
                {
                    WorkingDirectory = path_dir,
                };

                // Waits until the new process's message loop is idle before returning.
                using (Process process = Process.Start(startInfo))
                    process.WaitForInputIdle();
            }
            else
            {
                // A null class name matches any window class; the title must match exactly,
                // including the trailing space.
                IntPtr hWnd = Libraries.User32Library.FindWindow(null, "LED Sync ");
                if (hWnd != IntPtr.Zero)
                {
                    const uint WM_COMMAND = (uint)Libraries.Message.WM_COMMAND;
                    const int IDM_EXIT = 0x8003;

                    Libraries.User32Library.SendMessage(hWnd, WM_COMMAND, IDM_EXIT, IntPtr.Zero);
                }
            }
        }
    }
}
