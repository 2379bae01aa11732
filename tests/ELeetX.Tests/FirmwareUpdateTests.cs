using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FirmwareUpdate.ViewModels;
using Prism.Events;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace ELeetX.Tests
{
    /// <summary>
    /// MainWindowViewModel reads the process's own command line, so each case runs this test
    /// assembly as a program with FirmwareUpdate's arguments (see Main).
    /// </summary>
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// With --board, works the W999 pages on the board WINRING0_STATE names instead. Otherwise
        /// builds the view model through the container as FirmwareUpdate's App does for its
        /// window, presses Start when it is enabled and prints Message, UpdateValue and UpdateMax.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--board")
                return W999LibTests.PagesOnThisBoard();
            var unity = new UnityContainer();
            unity.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            var vm = unity.Resolve<MainWindowViewModel>();
            var done = new ManualResetEventSlim();
            vm.PropertyChanged += (s, e) => {
                if (e.PropertyName == nameof(vm.Message) && vm.Message.StartsWith("Firmware update ")) done.Set();
            };
            if (vm.CmdStart.CanExecute()) {
                vm.CmdStart.Execute();
                done.Wait(TimeSpan.FromSeconds(60));
            }
            Console.WriteLine($"{vm.Message.Split('\r')[0]}|{vm.UpdateValue}|{vm.UpdateMax}");
            return 0;
        }

        /// <summary>Runs this assembly as a program, with one variable of the WinRing0 stand-in set if named.</summary>
        internal static string[] Run(string arguments, string variable = null, string value = null)
        {
            var start = new ProcessStartInfo("mono", $"\"{typeof(FirmwareUpdateTests).Assembly.Location}\" {arguments}") {
                UseShellExecute = false, RedirectStandardOutput = true,
            };
            if (variable != null) start.EnvironmentVariables[variable] = value;
            using (Process process = Process.Start(start)) {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim().Split('|');
            }
        }

        static string Firmware()
        {
            string path = Path.GetTempFileName();
            var bytes = new byte[64 * 32];
            new Random(490).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void StartSendsTheFileToTheMcu()
        {
            Assert.Equal(new[] { "Firmware update finished.", "64", "64" }, Run($"--product Z490 --fullname \"{Firmware()}\""));
        }

        [Fact]
        public void CloseFindsELeetXInFirmwareUpdatesFolder()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(FirmwareUpdateTests).Assembly.Location),
                "..", "..", "..", "..", "..", "ELeetX", "bin", "Debug", "net48");
            Assert.True(File.Exists(Path.Combine(folder, "FirmwareUpdate.exe")) && File.Exists(Path.Combine(folder, "ELeetX.exe")));
        }

        [Fact]
        public void FailingMcuEndsAfterTenRetries()
        {
            string[] result = Run($"--product Z490 --fullname \"{Firmware()}\"", "WINRING0_MCU_FAIL", "1");
            Assert.Equal("Firmware update failed.", result[0]);
            Assert.Equal("90", result[1]);
        }

        [Fact]
        public void MissingFileOrProductCannotStart()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            Assert.Equal(missing + " not found.", Run($"--product Z490 --fullname \"{missing}\"")[0]);
            Assert.Equal("Product not found.", Run($"--fullname \"{Firmware()}\"")[0]);
        }
    }
}
