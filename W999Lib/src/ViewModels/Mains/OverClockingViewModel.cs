/*
 * Presents the CPU's per-core and mesh multipliers and the CPU and mainboard voltage controls as
 * editable rows, and writes the edited values to hardware. Ratio rows raise RatioChanged into a
 * handler that keeps neighbouring rows ordered, while voltage rows push each selection straight
 * into their IVoltageCtrl; both kinds of edit mark ApplyCommand active. Applying copies the rows
 * into target ratios, re-reads the hardware's current ratios, then writes clocks and voltages in
 * an order chosen by whether core 0 goes up or down. After a successful ratio write, a one-second
 * timer polls a current-limit flag until it clears. Suspend saves profile slot 0 and disables the
 * commands; resume reloads it and rewrites the cached ratios.
 */
using IxdaBex.Core;
using MyNetLibrary.WinRing0;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using W999Lib.Events;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Linq;
using System.Windows.Threading;
using W999Lib.Models;
using W999Lib.Hardware.Mainboard;
using W999Lib.Hardware.CPU;
using W999Lib.Hardware;
using ValueType = W999Lib.Hardware.CPU.ValueType;

namespace W999Lib.ViewModels.Mains
{
    class OverClockingViewModel : BindableBase, INavigationAware
    {
        string _hardwareId;

        IApplicationCommands _applicationCommands;
        readonly IEventAggregator _eventAggregator;

        ELeetXCtrl _eLeetX;
        IMainboard _mainboard;
        ISupportCPU _cpu;
        /// <summary>
        /// Last known hardware ratios per core, read at start and after each successful write;
        /// apply and applyClock compare targets against these.
        /// </summary>
        List<int> _coreRatios;
        int _meshRatio;
        bool _isCurrentLimit;
        List<IVoltageCtrl> _voltageCtrls;
        /// <summary>
        /// Polls the current-limit flag once it has been seen set after a ratio write.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// Command IsActive states saved on suspend and restored on resume.
        /// </summary>
        bool _isLoadActive;
        bool _isSaveActive;
        bool _isApplyActive;

        #region Properties
        // Clock
        public ObservableCollection<RatioItemVM> RatioItems { get; set; }

        public bool IsSupportOC { get; private set; }

        // Voltage
        public bool IsSupportOV { get; private set; }

        public ObservableCollection<VoltageItemVM> VoltageItems { get; set; }

        // Command
        public DelegateCommand DefaultCommand { get; private set; }

        public DelegateCommand ApplyCommand { get; private set; }

        public DelegateCommand LoadCommand { get; private set; }

        public DelegateCommand SaveCommand { get; private set; }

        #endregion

        /// <summary>
        /// Holds the same RatioItemVM objects as RatioItems in the same order: cores 0 to
        /// CoreCount-1, then the mesh at index CoreCount when present.
        /// </summary>
        List<RatioItemVM> _ratios = new List<RatioItemVM>();
        /// <summary>
        /// Values for the next apply, filled from the rows by ratioItemsToTarget or from the cached
        /// ratios on resume.
        /// </summary>
        List<int> _targetCoreRatios = new List<int>();
        int _targetMeshRatio;

        public OverClockingViewModel(IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            // Runs before the commands exist; the ratio handler reads ApplyCommand, but handlers
            // are attached only after each row is built, so the initial value set in RatioItemVM's
            // constructor fires no event here.
            onInitialize();

            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ProfileLoaded>()?.Subscribe(onProfileLoaded);

            _applicationCommands = applicationCommands;
            DefaultCommand = new DelegateCommand(onDefault);
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);

            ApplyCommand = new DelegateCommand(onApply);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);

            LoadCommand = new DelegateCommand(onLoad);
            _applicationCommands.LoadCommand.RegisterCommand(LoadCommand);

            SaveCommand = new DelegateCommand(onSave);
            _applicationCommands.SaveCommand.RegisterCommand(SaveCommand);

            // Static system event; the handler saves state before sleep and reapplies it after
            // wake.
            SystemEvents.PowerModeChanged += onPowerModeChanged;
        }

        void onInitialize()
        {
            _eLeetX = ELeetXCtrl.Instance;
            // When the controller is not initialized, the hardware fields, row collections and
            // timer stay null and no hardware is read.
            if (!_eLeetX.IsInitialized)
                return;

            _mainboard = _eLeetX.Mainboard;
            _cpu = _eLeetX.CPU;

            initialClock();
            initialVoltage();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
        }

        #region Clock

        void initialClock()
        {
            // Support Check
            IsSupportOC = _cpu.IsSupportOC;
            RaisePropertyChanged(nameof(IsSupportOC));

            // Ratio
            RatioItems = new ObservableCollection<RatioItemVM>();
            // Every slider shares one range covering both core and mesh limits, e.g. core 8..50
            // and mesh 8..30 give 8..50; each row's own floor is passed separately as minLimit.
            int min = Math.Min(_cpu.CoreRatioRange[0], _cpu.MeshRatioRange[0]);
            int max = Math.Max(_cpu.CoreRatioRange[1], _cpu.MeshRatioRange[1]);

            // A failed read leaves whatever the call wrote, as in updateCurrentRatios.
            _cpu.GetCoreRatios(out _coreRatios, ValueType.Current);

            RatioItemVM item;
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                // With CoreRatioStage 1 only core 0 is editable, and the handler copies its value
                // to the other cores.
                bool enable = _cpu.CoreRatioStage != 1 || i == 0;
                item = new RatioItemVM("Core #" + i.ToString("00"), i,
                    min, max, _coreRatios[i], _cpu.CoreRatioRange[0], enable);
                item.RatioChanged += ratioChangedHandler;

                RatioItems.Add(item);
                _ratios.Add(item);
            }

            // The mesh row is added only when its current ratio can be read; its index equals
            // CoreCount, which checkMeshRatio, valuesToRatioItems and ratioItemsToTarget rely on.
            if (_cpu.GetMeshRatio(out int meshRatio, ValueType.Current))
            {
                _meshRatio = meshRatio;
                item = new RatioItemVM("Mesh", _ratios.Count, min, max, _meshRatio, _cpu.MeshRatioRange[0]);
                item.RatioChanged += ratioChangedHandler;

                RatioItems.Add(item);
                RaisePropertyChanged(nameof(RatioItems));
                _ratios.Add(item);
            }
        }

        /// <summary>
        /// Keeps the rows ordered so no ratio exceeds one at a lower index. Adjustments made here
        /// through SetRatio raise no event, so they do not cascade.
        /// </summary>
        void ratioChangedHandler(object sender, int e)
        {
            ApplyCommand.IsActive = true;

            var item = sender as RatioItemVM;
            int index = item.Index;
            int count, ratioOld;
            if (_cpu.CoreRatioStage == 1)
            {
                // Stage 1: core 0 drives every core row; any other enabled row (the mesh) raises
                // the lower-indexed rows beneath it to its value.
                if (index == 0)
                {
                    for (int i = 1; i < _coreRatios.Count; i++)
                        _ratios[i].SetRatio(item.Ratio);
                }
                else
                {
                    for (int i = index - 1; i >= 0; i--)
                    {
                        if (_ratios[i].Ratio >= item.Ratio)
                            break;
                        _ratios[i].SetRatio(item.Ratio);
                    }
                }
                checkMeshRatio();
                return;
            }

            // Previous item
            if (index > 0)
            {
                // Raising a row lifts earlier rows that are lower, stopping at the first one
                // already at or above it; e.g. rows 45, 44, 43 with row 2 set to 46 become 46, 46,
                // 46.
                for (int i = index - 1; i >= 0; i--)
                {
                    if (_ratios[i].Ratio >= item.Ratio)
                        break;
                    _ratios[i].SetRatio(item.Ratio);
                }
            }

            // Next item
            for (int i = index + 1; i < _ratios.Count; i++)
            {
                // Lowering a row pulls later rows down the same way, including the mesh row at the
                // end.
                if (_ratios[i].Ratio <= item.Ratio)
                    break;
                _ratios[i].SetRatio(item.Ratio);
            }

            // Fix voltage target
            count = 1;
            // Counts runs of distinct consecutive ratios among the rows before the last one; once
            // eight distinct values have been seen, each later row that differs is set back to the
            // eighth value, e.g. rows 50 down to 43 then 42 turns the 42 into 43. Assigning Ratio
            // goes through the setter, so the clamp applies and RatioChanged re-enters this
            // handler for that row.
            ratioOld = _ratios[0].Ratio;
            for (int i = 1; i < _ratios.Count - 1; i++)
            {
                if (ratioOld != _ratios[i].Ratio)
                {
                    if (count == 8)
                    {
                        _ratios[i].Ratio = ratioOld;
                        continue;
                    }
                    count++;
                    ratioOld = _ratios[i].Ratio;
                }
            }

            checkMeshRatio();
        }

        /// <summary>
        /// The mesh row may not exceed the last core's ratio; assigning through Ratio raises the
        /// mesh row's own RatioChanged.
        /// </summary>
        void checkMeshRatio()
        {
            int index = _cpu.CoreCount;
            if (_ratios.Count > index && _ratios[index].Ratio > _ratios[index - 1].Ratio)
                _ratios[index].Ratio = _ratios[index - 1].Ratio;
        }

        public bool IsCurrentLimit
        {
            get { return _isCurrentLimit; }
            set { SetProperty(ref _isCurrentLimit, value); }
        }

        /// <summary>
        /// Reads IA_PERF_LIMIT_REASONS (MSR 0x64F) and tests bit 8 (mask 0x100); a failed read
        /// reports no limit.
        /// </summary>
        bool isCurrentLimit()
        {
            bool multiplierLimit = false;
            if (Ring0.Rdmsr((uint)MSRRegisters.IA_PERF_LIMIT_REASONS, out uint eax, out _))
                multiplierLimit = (eax & 0x100) != 0;
            return multiplierLimit;
        }

        #endregion

        #region Voltage

        /// <summary>
        /// CPU controls in AdaptiveOffset mode get one offset row; other CPU controls get a target
        /// row plus an offset row without a reading, so VoltageItems can hold more rows than
        /// _voltageCtrls holds controls. Mainboard controls get one plain row each.
        /// </summary>
        void initialVoltage()
        {
            IsSupportOV = true;
            RaisePropertyChanged(nameof(IsSupportOV));

            VoltageItems = new ObservableCollection<VoltageItemVM>();
            _voltageCtrls = new List<IVoltageCtrl>();

            VoltageItemVM target;
            VoltageItemVM item;
            for (int i = 0; i < _cpu.VoltageControls.Count; i++)
            {
                var volCtrl = _cpu.VoltageControls[i];
                if (volCtrl.ControlMode == ControlMode.AdaptiveOffset)
                {
                    item = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Offset, volCtrl.IsSupportMonitor);
                    item.VoltageChanged += voltageChangedHandler;
                    VoltageItems.Add(item);
                }
                else
                {
                    target = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Target, volCtrl.IsSupportMonitor);
                    item = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Offset, false);
                    target.VoltageChanged += voltageChangedHandler;
                    item.VoltageChanged += voltageChangedHandler;
                    VoltageItems.Add(target);
                    VoltageItems.Add(item);
                }
                // Each control is listed once, for applyVoltage and for Monitoring.
                _voltageCtrls.Add(volCtrl);
            }

            for (int i = 0; i < _mainboard.VoltageControls.Count; i++)
            {
                var volCtrl = _mainboard.VoltageControls[i];
                item = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Normal, volCtrl.IsSupportMonitor);
                item.VoltageChanged += voltageChangedHandler;
                VoltageItems.Add(item);
                _voltageCtrls.Add(volCtrl);
            }

            RaisePropertyChanged(nameof(VoltageItems));
        }

        /// <summary>
        /// Turns live readings on or off only for controls that support them; the null check covers
        /// an uninitialized controller.
        /// </summary>
        void Monitoring(bool isEnable = true)
        {
            if (_voltageCtrls == null)
                return;

            foreach (var item in _voltageCtrls)
            {
                if(item.IsSupportMonitor)
                    item.IsMonitoring = isEnable;
            }
        }

        #endregion

        /// <summary>
        /// Runs only after applyClock saw the limit set; stops itself and clears IsCurrentLimit
        /// once the flag reads clear.
        /// </summary>
        void timerTick(object sender, EventArgs e)
        {
            if (!isCurrentLimit())
            {
                _timer.Stop();
                IsCurrentLimit = false;
            }
        }

        /// <summary>
        /// Reloading rows from the profile marks Apply active through the change handlers, so it is
        /// cleared after onProfile has written the values.
        /// </summary>
        void onProfileLoaded()
        {
            onProfile();
            ApplyCommand.IsActive = false;
        }

        void onPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Slot 0 carries the state across sleep: suspend freezes the commands and then saves
            // it; resume loads it, rewrites the cached values to hardware and restores the command
            // states.
            ELeetXProfile profile = ELeetXProfile.Instance;
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    profile.LoadProfile(0);
                    onProfile0();
                    resumeCommands();
                    break;
                case PowerModes.Suspend:
                    resumeCommands(false);
                    profile.SaveProfile(0);
                    break;
            }
        }

        /// <summary>
        /// On suspend remembers Apply, Load and Save availability and disables all four commands;
        /// on resume restores the three saved states, with Default always re-enabled.
        /// </summary>
        void resumeCommands(bool isResume = true)
        {
            if (isResume)
            {
                ApplyCommand.IsActive = _isApplyActive;
                DefaultCommand.IsActive = true;
                LoadCommand.IsActive = _isLoadActive;
                SaveCommand.IsActive = _isSaveActive;
            }
            else
            {
                _isApplyActive = ApplyCommand.IsActive;
                _isLoadActive = LoadCommand.IsActive;
                _isSaveActive = SaveCommand.IsActive;

                ApplyCommand.IsActive = false;
                DefaultCommand.IsActive = false;
                LoadCommand.IsActive = false;
                SaveCommand.IsActive = false;
            }
        }

        #region Commands

        private void onLoad()
        {
        }

        private void onSave()
        {
        }

        /// <summary>
        /// Writes targets to hardware. The order depends only on core 0: when its target is equal
        /// or lower, clocks are written first; when higher, voltages go first, e.g. current 40 and
        /// target 45 applies voltage then clocks. A target list without one entry per core writes
        /// nothing, voltage included.
        /// </summary>
        void apply()
        {
            if(!IsSupportOC)
            {
                applyVoltage();
                return;
            }
            if (_targetCoreRatios.Count != _cpu.CoreCount)
                return;

            if (_targetCoreRatios[0] <= _coreRatios[0])
            { // Up -> Down
                applyClock();
                applyVoltage();
            }
            else
            { // Down -> Up
                applyVoltage();
                applyClock();
            }
        }

        /// <summary>
        /// Rows become targets and the cached ratios are re-read from hardware, so applyClock
        /// compares against the live state. Voltage rows already wrote their selection into the
        /// controls when it changed, so apply only calls Apply on each control.
        /// </summary>
        void onApply()
        {
            if (IsSupportOC)
            {
                ratioItemsToTarget();
                updateCurrentRatios();
            }
            apply();
            ApplyCommand.IsActive = false;
        }

        /// <summary>
        /// Loading default ratios into the rows runs the ordering handler and enables Apply;
        /// voltage rows are reset to defaults before everything is written.
        /// </summary>
        void onDefault()
        {
            if (IsSupportOC)
                valuesToRatioItems();
            valuesToVoltageItems(true);
            onApply();
        }

        /// <summary>
        /// Profile ratios go into the rows and are written together with the voltages; the voltage
        /// rows are refreshed from their controls afterwards.
        /// </summary>
        void onProfile()
        {
            if (IsSupportOC)
                valuesToRatioItems(ValueType.Profile);
            onApply();
            valuesToVoltageItems(false);
        }

        /// <summary>
        /// Used on resume: targets are the ratios cached before sleep, then the caches are re-read
        /// from hardware, so applyClock rewrites any ratio that differs after wake. Reversing these
        /// two steps would make targets equal the re-read values and nothing would be written.
        /// Voltage rows are pushed back into their controls after the apply.
        /// </summary>
        void onProfile0()
        {
            if (IsSupportOC)
            {
                _targetCoreRatios.Clear();
                _targetCoreRatios = new List<int>(_coreRatios);
                _targetMeshRatio = _meshRatio;
                updateCurrentRatios();
            }
            apply();
            voltageItemsToValues();
        }

        #endregion

        /// <summary>
        /// Assignments go through Ratio, so each is clamped to the row's floor and, for enabled
        /// rows, runs the ordering handler, which can adjust rows set earlier.
        /// </summary>
        void valuesToRatioItems(ValueType valueType = ValueType.Default)
        {
            if (_cpu.GetCoreRatios(out List<int> ratios, valueType))
            {
                for (int i = 0; i < _cpu.CoreCount; i++)
                    _ratios[i].Ratio = ratios[i];
            }

            // Only when the mesh row was built.
            if (_ratios.Count > _cpu.CoreCount && _cpu.GetMeshRatio(out int meshRatio, valueType))
                _ratios[_cpu.CoreCount].Ratio = meshRatio;
        }

        /// <summary>
        /// Return values are ignored, so the caches take whatever the calls write to their out
        /// arguments.
        /// </summary>
        void updateCurrentRatios()
        {
            _cpu.GetCoreRatios(out _coreRatios, ValueType.Current);
            _cpu.GetMeshRatio(out _meshRatio, ValueType.Current);
        }

        /// <summary>
        /// Reads rows in RatioItems order; a mesh target is taken only when a mesh row follows the
        /// cores.
        /// </summary>
        void ratioItemsToTarget()
        {
            int count = _cpu.CoreCount;
            _targetCoreRatios.Clear();
            for (int i = 0; i < count; i++)
                _targetCoreRatios.Add(RatioItems[i].Ratio);

            if (RatioItems.Count > count)
                _targetMeshRatio = RatioItems[count].Ratio; // Mesh
        }

        /// <summary>
        /// Writes only what differs from the cache; the cache is updated only for a write that
        /// reported success, and the current-limit check runs only when at least one write
        /// succeeded.
        /// </summary>
        void applyClock()
        {
            // Check changed
            bool isCoreChanged = false;
            bool isMeshChanged = false;
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                if (_targetCoreRatios[i] != _coreRatios[i])
                {
                    isCoreChanged = true;
                    break;
                }
            }

            if (_targetMeshRatio != _meshRatio)
                isMeshChanged = true;

            // Apply ratio
            // Check Apply success or failure
            bool result = false;
            if (isCoreChanged && _cpu.SetCoreRatios(_targetCoreRatios))
            {
                _coreRatios = new List<int>(_targetCoreRatios);
                result = true;
            }
            if (isMeshChanged && _cpu.SetMeshRatio(_targetMeshRatio))
            {
                _meshRatio = _targetMeshRatio;
                result = true;
            }

            // Check current limit
            if (result && isCurrentLimit())
            {
                // Shows the warning and starts polling until the flag clears.
                IsCurrentLimit = true;
                _timer.Start();
            }
        }

        /// <summary>
        /// Pushes each row's state into its control, including the adaptive/override choice of
        /// target rows.
        /// </summary>
        void voltageItemsToValues()
        {
            if (VoltageItems == null)
                return;

            for (int i = 0; i < VoltageItems.Count; i++)
                VoltageItems[i].UiToCtrl();
        }

        void valuesToVoltageItems(bool isDefault = false)
        {
            if (VoltageItems == null)
                return;

            for (int i = 0; i < VoltageItems.Count; i++)
                VoltageItems[i].UpdateUI(isDefault);
        }

        void applyVoltage()
        {
            if (_voltageCtrls == null)
                return;

            for (int i = 0; i < _voltageCtrls.Count; i++)
                _voltageCtrls[i].Apply();
        }

        /// <summary>
        /// Any voltage selection or mode change enables Apply.
        /// </summary>
        void voltageChangedHandler(object sender, int e)
        {
            ApplyCommand.IsActive = true;
        }

        #region // Overriding
        /// <summary>
        /// Prism reuses this instance only for a navigation whose Hardware ID matches the stored
        /// one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            return hardwareId == _hardwareId;
        }

        /// <summary>
        /// Disables the shared Default and Apply entries and stops live readings while the view is
        /// hidden.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            DefaultCommand.IsActive = false;
            ApplyCommand.IsActive = false;
            Monitoring(false);
        }

        /// <summary>
        /// Apply is left inactive here and becomes active on the next edit.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Monitoring();

            if (navigationContext.Parameters.ContainsKey("Hardware ID"))
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;

            DefaultCommand.IsActive = true;
        }
        #endregion
    }
}
