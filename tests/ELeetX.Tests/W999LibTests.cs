/*
 * Exercises the W999 board library against one shared board controller, which the static Ctrl
 * field starts once and every test then reads through its CPU, Memory and Mainboard objects, the
 * profile store and the page view models. Most tests that change ratios, voltages, sensor
 * registers or settings set them back before returning, so the rest of the collection sees the
 * starting values. A few tests instead run PagesOnThisBoard in a child process against an edited
 * copy of the board description file. One test starts a local update server process and points the
 * setup page at it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using IxdaBex.Core;
using IxdaBex.Core.Events;
using MyNetLibrary.WinRing0;
using Prism.Events;
using Prism.Regions;
using W999Lib.Hardware;
using W999Lib.Hardware.CPU;
using W999Lib.Hardware.Memory;
using W999Lib.Models;
using W999Lib.ViewModels.Mains;
using Xunit;
using ValueType = W999Lib.Hardware.CPU.ValueType;

namespace ELeetX.Tests
{
    /// <summary>
    /// The "Board" collection makes xUnit run these tests one at a time, together with any other
    /// class in the same collection (W999ModuleTests is one), since they all drive the same
    /// singleton board.
    /// </summary>
    [Collection("Board")]
    public class W999LibTests
    {
        /// <summary>
        /// Set once, when the class is first used; tests then reach the board through this field
        /// rather than starting it again.
        /// </summary>
        static readonly ELeetXCtrl Ctrl = Board.Start();

        static class Board
        {
            public static ELeetXCtrl Start()
            {
                // Blocks until the controller has started; no aggregator is passed because no test
                // listens to this first start.
                ELeetXCtrl.Instance.InitializeAsync(null).Wait();
                return ELeetXCtrl.Instance;
            }
        }

        /// <summary>
        /// Each call builds a fresh page with its own aggregator and command set, so event
        /// subscriptions never carry over from one test to the next.
        /// </summary>
        static OverClockingViewModel overClocking() => new OverClockingViewModel(new EventAggregator(), new ApplicationCommands());

        /// <summary>
        /// Asks for the ratios the hardware holds now (ValueType.Current), as opposed to those
        /// stored in a profile.
        /// </summary>
        static List<int> currentRatios()
        {
            Ctrl.CPU.GetCoreRatios(out List<int> ratios, ValueType.Current);
            return ratios;
        }

        [Fact]
        public async Task InitializePublishesTheBoardsMainView()
        {
            var ea = new EventAggregator();
            ProductInfo published = null;
            ea.GetEvent<Initialized>().Subscribe(p => published = p);
            // A second start of the singleton, this time with an aggregator so the Initialized
            // payload can be captured; if nothing is published, published stays null and the
            // asserts below throw.
            await ELeetXCtrl.Instance.InitializeAsync(ea);

            Assert.True(Ctrl.IsInitialized);
            Assert.Equal("W999Main", published.ViewName);
            Assert.Equal(ProductType.Mainboard, published.ProductType);
            Assert.Equal("VEN_8086&DEV_0685", published.HardwareId);
        }

        /// <summary>
        /// Run as a program on the board that WINRING0_STATE names (see FirmwareUpdateTests.Main):
        /// builds the overclocking page, presses Default and loads a profile.
        /// </summary>
        public static int PagesOnThisBoard()
        {
            ELeetXCtrl.Instance.InitializeAsync(null).Wait();
            var ea = new EventAggregator();
            var commands = new ApplicationCommands();
            var overClocking = new OverClockingViewModel(ea, commands);
            overClocking.DefaultCommand.Execute();
            ea.GetEvent<W999Lib.Events.ProfileLoaded>().Publish();
            // Prints "IsInitialized|row count"; when RatioItems is null the count prints as
            // nothing, which the caller sees as an empty field.
            Console.WriteLine($"{ELeetXCtrl.Instance.IsInitialized}|{overClocking.RatioItems?.Count}");
            return 0;
        }

        [Fact]
        public void PagesWorkWithoutTheBoardOrItsCurrentRatios()
        {
            // A random file name that does not exist leaves the board uninitialized and the page
            // without rows, giving "False" and an empty count.
            Assert.Equal(new[] { "False", "" }, pagesOn(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt")));
            Assert.Equal(new[] { "True", "11" }, pagesOn(boardWithout("msr 0x1AD"))); // the core ratios
            Assert.Equal(new[] { "True", "10" }, pagesOn(boardWithout("msr 0x620"))); // the mesh ratio: no mesh row
        }

        /// <summary>
        /// Runs PagesOnThisBoard in another process with the given board file and returns the two
        /// fields it printed.
        /// </summary>
        static string[] pagesOn(string board) => FirmwareUpdateTests.Run("--board", "WINRING0_STATE", board);

        static string boardWithout(string line)
        {
            // Copies winring0-board.txt from beside the test assembly into a fresh temp file,
            // dropping every line that starts with the given text, so exactly one register is
            // missing.
            string board = Path.GetTempFileName();
            File.WriteAllLines(board, File.ReadLines(Path.Combine(Path.GetDirectoryName(typeof(W999LibTests).Assembly.Location),
                "winring0-board.txt")).Where(l => !l.StartsWith(line)));
            return board;
        }

        [Fact]
        public void OverClockingAppliesRatiosAndVoltagesAndDefaultRestoresThem()
        {
            var vm = overClocking();
            // Captured before any change, so the asserts below can check that Apply touched only
            // row 0 and that Default puts every ratio back.
            List<int> defaults = currentRatios();
            Assert.Equal(11, vm.RatioItems.Count); // ten cores and the mesh

            vm.RatioItems[0].Ratio = 54;
            VoltageItemVM coreTarget = vm.VoltageItems.First(v => v.Name == "CPU Core Target Voltage");
            // Picks the option by its label, so the test does not depend on where 1.250 V sits in
            // the list.
            coreTarget.SelectedIndex = coreTarget.VoltageItems.IndexOf("1.250 V");
            Assert.True(vm.ApplyCommand.IsActive);
            vm.ApplyCommand.Execute();

            Assert.Equal(54, currentRatios()[0]);
            Assert.Equal(defaults.Skip(1), currentRatios().Skip(1));
            Assert.Equal(OverclockingMailboxCompletionCodes.PASS, OCMailbox.Request(OCMailbox.ReadVoltageFrequency, 0, 0, out uint vf));
            // Bits 8 to 19 of the mailbox reply hold the target voltage; 1280 is 1.250 × 1024.
            Assert.Equal(1280u, (vf >> 8) & 0xFFF);
            Assert.False(vm.IsCurrentLimit);

            vm.DefaultCommand.Execute();
            Assert.Equal(defaults, currentRatios());
            OCMailbox.Request(OCMailbox.ReadVoltageFrequency, 0, 0, out vf);
            // After Default the same field reads 0.
            Assert.Equal(0u, (vf >> 8) & 0xFFF);
        }

        [Fact]
        public void ARatioOverTheCurrentLimitRaisesTheFlag()
        {
            var vm = overClocking();
            vm.RatioItems[0].Ratio = 56; // the board limits ratios over 55
            vm.ApplyCommand.Execute();
            Assert.True(vm.IsCurrentLimit);
            // Puts the ratios back for later tests.
            vm.DefaultCommand.Execute();
        }

        [Fact]
        public void RatioChangesKeepTheRowsOrdered()
        {
            var vm = overClocking();
            var rows = vm.RatioItems;

            // Rows stay non-increasing from the first core to the mesh row: raising row 4 to 53
            // raises rows 0 to 3 to match, while row 5 keeps its 51.
            rows[4].Ratio = 53; // lifts the lower rows before it
            Assert.Equal(new[] { 53, 53, 53, 53, 53, 51 }, rows.Take(6).Select(r => r.Ratio));

            // Lowering row 1 to 40 leaves row 0 above it and clamps every later row to at most 40;
            // the mesh row, index 10, lands on exactly 40.
            rows[1].Ratio = 40; // pulls the later rows down, the mesh included
            Assert.Equal(53, rows[0].Ratio);
            Assert.All(rows.Skip(1), r => Assert.True(r.Ratio <= 40));
            Assert.Equal(40, rows[10].Ratio);
        }

        [Fact]
        public void CpuSettingsOutsideTheirLimitsAreRefused()
        {
            // Compared after both refused calls to show that neither wrote any ratio.
            List<int> before = currentRatios();
            Assert.False(Ctrl.CPU.SetCoreRatios(Enumerable.Range(40, 10).Reverse().ToList())); // ten groups
            // One step above the top of MeshRatioRange.
            Assert.False(Ctrl.CPU.SetMeshRatio(Ctrl.CPU.MeshRatioRange[1] + 1));
            Assert.Equal(before, currentRatios());

            var core = (VoltageCtrl)Ctrl.CPU.VoltageControls[0];
            VoltageSetting current = core.Current;
            core.VoltageUI = "1.600 V"; // over what the mailbox takes
            Assert.False(core.Apply());
            // A refused Apply must leave Current unchanged.
            Assert.Equal(current, core.Current);
            // Raw mailbox requests: 1638 shifted into bit 8 and up (about 1.600 × 1024) is
            // rejected, and domain 7 is not a supported domain.
            Assert.Equal(OverclockingMailboxCompletionCodes.VOLTAGE_EXCEEDS_LIMITS,
                OCMailbox.Request(OCMailbox.WriteVoltageFrequency, 0, 1638u << 8, out _));
            Assert.Equal(OverclockingMailboxCompletionCodes.DOMAIN_NOT_SUPPORT, OCMailbox.Request(OCMailbox.ReadVoltageFrequency, 7, 0, out _));
        }

        [Fact]
        public void CpuAndMemoryInformation()
        {
            ISupportCPU cpu = Ctrl.CPU;
            Assert.Equal("Intel(R) Core(TM) i9-10900K CPU @ 3.70GHz", cpu.CPUIDs[0][0].BrandString);
            // Compared as one tuple so a failure shows all four values at once.
            Assert.Equal((10, 20, 125f, 100), (cpu.CoreCount, cpu.ThreadCount, cpu.GenericCPU.MaxTDP, cpu.TjMax));
            // Clocks and temperatures are filled in only by UpdateMonitor.
            cpu.UpdateMonitor();
            Assert.Equal(5300f, cpu.CoreClocks[0]);
            Assert.Equal(45, cpu.CoreTemperatures[0]);

            IMemory memory = Ctrl.Memory;
            Assert.True(memory.GetProperty(PropertyName.MemoryFrequency, out uint frequency));
            Assert.Equal(1600000u, frequency);
            Assert.True(memory.GetProperty(PropertyName.MemoryMultiplier, out uint multiplier));
            Assert.Equal(16u, multiplier);
            // Each timing of index 0 becomes "name value"; a failed read gives null and fails the
            // sequence compare.
            var timings = memory.GetTimingPropertyNames()
                .Select(p => memory.GetTimingProperty(0, p, out string name, out string info) ? name + " " + info : null);
            Assert.Equal(new[] { "tCL 16", "tRCD 16", "tRP 16", "tRAS 36", "Command Rate 2T", "tRFC 560" }, timings);
            // Index 2 has no timings, so the read returns false.
            Assert.False(memory.GetTimingProperty(2, PropertyName.MemoryTCL, out _, out _));
            Assert.Equal("16 GB", Utility.ShowSize(SMBIOS.Instance.MemorySize));
        }

        [Fact]
        public void MonitoringFollowsTheBoardAfterAnUpdate()
        {
            var vm = new MonitoringViewModel();
            MonitorItemVM cpuTemperature = vm.TempItems.Single(t => t.Name == "CPU");
            Assert.Equal("45 °C", cpuTemperature.Value);
            Assert.Equal("1125 RPM", vm.FanItems[0].Value);

            // Writes 61 through ports 0x295 and 0x296 and expects it back as the CPU temperature;
            // the finally block writes 45 so later tests see the original reading.
            Ring0.WriteIoPort(0x295, 0x28);
            Ring0.WriteIoPort(0x296, 61);
            try
            {
                var parameters = new NavigationParameters { { "Hardware ID", "x" } };
                // Navigating to the page and then away from it is what refreshes the values here.
                vm.OnNavigatedTo(new NavigationContext("MainRegion", "W999Monitoring", parameters));
                vm.OnNavigatedFrom(null);
                Assert.Equal("61 °C", cpuTemperature.Value);
            }
            finally
            {
                Ring0.WriteIoPort(0x295, 0x28);
                Ring0.WriteIoPort(0x296, 45);
            }
        }

        [Fact]
        public void AProfileSavedInASlotLoadsBack()
        {
            ELeetXProfile profile = ELeetXProfile.Instance;
            // Slot 7 must start empty; on it a load and a profile ratio read both fail.
            Assert.False(profile.IsProfileData(7));
            Assert.False(profile.LoadProfile(7)); // an empty slot changes nothing
            Assert.False(Ctrl.CPU.GetCoreRatios(out _, ValueType.Profile));

            List<int> saved = currentRatios();
            var dram = (VoltageCtrl)Ctrl.Mainboard.VoltageControls[0];
            dram.VoltageUI = "1.350 V";
            Assert.True(dram.Apply());
            // Saves the current ratios and the DRAM voltage of 1.350 V into slot 7.
            Assert.True(profile.SaveProfile(7));
            Assert.True(profile.IsProfileData(7));

            // Resets the voltage to Auto so that the load has something to restore.
            dram.VoltageUI = VoltageCtrl.Auto;
            dram.Apply();
            Assert.True(profile.LoadProfile(7));
            Assert.True(Ctrl.CPU.GetCoreRatios(out List<int> loaded, ValueType.Profile));
            Assert.Equal(saved, loaded);
            Assert.Equal("1.350 V", dram.VoltageUI);
            // The selected index must agree with the restored label.
            Assert.Equal(dram.GetItems(ControlMode.Default).IndexOf("1.350 V"), dram.GetItemsIndex(ControlMode.Default));
            // Leaves DRAM at Auto for later tests; slot 7 keeps its saved data.
            dram.VoltageUI = VoltageCtrl.Auto;
            dram.Apply();
        }

        [Fact]
        public void SetupPublishesItsChoicesAndStoresAChangedPeriod()
        {
            var ea = new EventAggregator();
            bool? minimized = null, withOS = null;
            ea.GetEvent<StartMinimized_Changed>().Subscribe(b => minimized = b);
            ea.GetEvent<StartWithOS_Changed>().Subscribe(b => withOS = b);
            var vm = new SetupViewModel(ea) { IsStartMinimized = true, IsStartWithOS = false, UpdateIndex = 3 };
            bool finished = false;
            vm.FinishInteraction = () => finished = true;

            vm.OKCommand.Execute();

            // OK publishes both choices through the aggregator.
            Assert.Equal((true, false), (minimized, withOS));
            Assert.True(finished);
            Assert.Equal(3u, UpdateOnLine.Instance.UpdateIndex);
            // Sets the shared singleton back to 2 for later tests.
            UpdateOnLine.Instance.UpdateIndex = 2;
        }

        [Fact]
        public async Task CheckNowAgainstTheUpdateServerRecordsLastUpdate()
        {
            int port = freePort();
            string server = Path.Combine(Path.GetDirectoryName(typeof(W999LibTests).Assembly.Location), "UpdateServer.exe");
            // Runs the server under mono with stdout redirected, so the test can wait for its
            // first line.
            using (Process process = Process.Start(new ProcessStartInfo("mono", $"\"{server}\" --port {port} --version 9.0.0")
                { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    // Blocks until the server prints its first line, so no request is sent before
                    // it is listening.
                    process.StandardOutput.ReadLine(); // serving
                    Directory.CreateDirectory(AppData.Folder);
                    // The setup page takes its update address from Update.txt in AppData, here
                    // pointed at the local server.
                    File.WriteAllText(AppData.PathOf("Update.txt"), $"UpdateUrl=http://localhost:{port}/W999/version\n");
                    var vm = new SetupViewModel(null);
                    var states = new List<bool>();
                    vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.IsCheckNowEnable)) states.Add(vm.IsCheckNowEnable); };
                    Assert.Equal("", vm.LastUpdate);

                    vm.CmdCheckNow.Execute();
                    // Polls every 50 ms for up to 100 tries, about 5 seconds, until the check
                    // fills in LastUpdate.
                    for (int i = 0; i < 100 && vm.LastUpdate == ""; i++)
                        await Task.Delay(50);

                    Assert.NotEqual("", vm.LastUpdate);
                    Assert.Equal(UpdateOnLine.Instance.LastUpdate, vm.LastUpdate);
                    // Check Now is disabled while the check runs and enabled again afterwards.
                    Assert.Equal(new[] { false, true }, states);
                    Assert.True(await UpdateOnLine.Instance.CheckNowAsync()); // 9.0.0 is newer
                }
                finally
                {
                    // Stops the server even when an assert fails.
                    process.Kill();
                }
            }
        }

        static int freePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once and the
            // number is passed to the server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
