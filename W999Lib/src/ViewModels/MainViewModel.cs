/*
 * Drives the main window for one device, identified by the hardware ID received on navigation. It
 * swaps pages into a per-device region, keeps nine profile slots in step with the profile store,
 * and fills the CPU, clock and memory lists from the hardware controller. The constructor wires
 * event subscriptions and commands, then reads the profile slots, registers Alt hotkeys and builds
 * the info lists, in that order. A one-second dispatcher timer refreshes the clock and memory
 * lists only while their sections are expanded, and it stops when the view is left or the window
 * is dragged. A slot can be picked by click, by the SelectProfile event or by hotkey, and Load and
 * Save then act on that shared index.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using W999Lib.Models;
using W999Lib.Hardware;
using W999Lib.Hardware.CPU;
using W999Lib.Hardware.Memory;
using W999Lib.Hardware.Mainboard;
using System.Collections.ObjectModel;
using W999Lib.ViewModels.Mains;
using W999Lib.Events;
using IxdaBex.Core;
using IxdaBex.Core.Events;

namespace W999Lib.ViewModels
{
    class MainViewModel : BindableBase, INavigationAware
    {
        readonly IEventAggregator _eventAggregator;
        readonly IRegionManager _regionManager;

        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Region that pages are navigated into. OnNavigatedTo sets it to "MainRegion" plus the
        /// hardware ID, so each device gets its own region.
        /// </summary>
        private string _regionName;
        public string RegionName
        {
            get { return _regionName; }
            set { SetProperty(ref _regionName, value); }
        }

        private string _hardwareId;
        /// <summary>
        /// Page shown on the next navigation. It starts on the overclocking page and every Navigate
        /// call replaces it, so returning to this view restores the last page.
        /// </summary>
        private string _lastNavigation = "OverClocking";
        /// <summary>
        /// Passed to every page as the "MainRegion" parameter, and notified when this view is left.
        /// </summary>
        private RegionView _mainRegionViews = new RegionView();

        /// <summary>
        /// Menu radio states. updateMenu sets exactly one of the five to true for a known page
        /// name, and sets all of them to false for any other name.
        /// </summary>
        private bool isOverClockingChecked;
        public bool IsOverClockingChecked
        {
            get => isOverClockingChecked;
            set
            {
                isOverClockingChecked = value;
                RaisePropertyChanged();
            }
        }
        private bool isMemoryChecked;
        public bool IsMemoryChecked
        {
            get => isMemoryChecked;
            set
            {
                isMemoryChecked = value;
                RaisePropertyChanged();
            }
        }
        private bool isMonitoringChecked;
        public bool IsMonitoringChecked
        {
            get => isMonitoringChecked;
            set
            {
                isMonitoringChecked = value;
                RaisePropertyChanged();
            }
        }
        private bool isSystemChecked;
        public bool IsSystemChecked
        {
            get => isSystemChecked;
            set
            {
                isSystemChecked = value;
                RaisePropertyChanged();
            }
        }
        private bool isLcmSettingChecked;
        public bool IsLcmSettingChecked
        {
            get => isLcmSettingChecked;
            set
            {
                isLcmSettingChecked = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Flags for slots 1 to 9 that hold saved data. This class only ever sets them to true,
        /// from initialProfiles and Save.
        /// </summary>
        private bool _isProfile1Available;
        public bool IsProfile1Available { get => _isProfile1Available; set => SetProperty(ref _isProfile1Available, value); }
        private bool _isProfile2Available;
        public bool IsProfile2Available { get => _isProfile2Available; set => SetProperty(ref _isProfile2Available, value); }
        private bool _isProfile3Available;
        public bool IsProfile3Available { get => _isProfile3Available; set => SetProperty(ref _isProfile3Available, value); }
        private bool _isProfile4Available;
        public bool IsProfile4Available { get => _isProfile4Available; set => SetProperty(ref _isProfile4Available, value); }
        private bool _isProfile5Available;
        public bool IsProfile5Available { get => _isProfile5Available; set => SetProperty(ref _isProfile5Available, value); }
        private bool _isProfile6Available;
        public bool IsProfile6Available { get => _isProfile6Available; set => SetProperty(ref _isProfile6Available, value); }
        private bool _isProfile7Available;
        public bool IsProfile7Available { get => _isProfile7Available; set => SetProperty(ref _isProfile7Available, value); }
        private bool _isProfile8Available;
        public bool IsProfile8Available { get => _isProfile8Available; set => SetProperty(ref _isProfile8Available, value); }
        private bool _isProfile9Available;
        public bool IsProfile9Available { get => _isProfile9Available; set => SetProperty(ref _isProfile9Available, value); }

        /// <summary>
        /// Selection flags for the slots. updateProfile sets at most one to true, and none for an
        /// index outside 1 to 9.
        /// </summary>
        private bool isProfile1Checked;
        public bool IsProfile1Checked { get => isProfile1Checked; set => SetProperty(ref isProfile1Checked, value); }
        private bool isProfile2Checked;
        public bool IsProfile2Checked { get => isProfile2Checked; set => SetProperty(ref isProfile2Checked, value); }
        private bool isProfile3Checked;
        public bool IsProfile3Checked { get => isProfile3Checked; set => SetProperty(ref isProfile3Checked, value); }
        private bool isProfile4Checked;
        public bool IsProfile4Checked { get => isProfile4Checked; set => SetProperty(ref isProfile4Checked, value); }
        private bool isProfile5Checked;
        public bool IsProfile5Checked { get => isProfile5Checked; set => SetProperty(ref isProfile5Checked, value); }
        private bool isProfile6Checked;
        public bool IsProfile6Checked { get => isProfile6Checked; set => SetProperty(ref isProfile6Checked, value); }
        private bool isProfile7Checked;
        public bool IsProfile7Checked { get => isProfile7Checked; set => SetProperty(ref isProfile7Checked, value); }
        private bool isProfile8Checked;
        public bool IsProfile8Checked { get => isProfile8Checked; set => SetProperty(ref isProfile8Checked, value); }
        private bool isProfile9Checked;
        public bool IsProfile9Checked { get => isProfile9Checked; set => SetProperty(ref isProfile9Checked, value); }

        private bool _isKeyVisible;
        public bool IsKeyVisible { get => _isKeyVisible; set => SetProperty(ref _isKeyVisible, value); }
        private bool _isLedVisible;
        public bool IsLedVisible { get => _isLedVisible; set => SetProperty(ref _isLedVisible, value); }

        private ObservableCollection<Color> _ledColors;
        public ObservableCollection<Color> LedColors
        {
            get => _ledColors;
            set => SetProperty(ref _ledColors, value);
        }
        private bool _isInitialized;
        public bool IsInitialized
        {
            get => _isInitialized;
            set => SetProperty(ref _isInitialized, value);
        }
        private bool _isMultiSelect;
        public bool IsMultiSelect
        {
            get => _isMultiSelect;
            set => SetProperty(ref _isMultiSelect, value);
        }

        /// <summary>
        /// Opening either section refreshes the lists at once and restarts the timer. Closing a
        /// section does nothing in the setter; the next tick stops the timer once both sections are
        /// closed.
        /// </summary>
        private bool _isClockExpanded;
        public bool IsClockExpanded
        {
            get => _isClockExpanded;
            set
            {
                SetProperty(ref _isClockExpanded, value);
                if (_isClockExpanded)
                {
                    updateInformations();
                }
            }
        }
        private bool _isMemoryExpanded;
        public bool IsMemoryExpanded
        {
            get => _isMemoryExpanded;
            set
            {
                SetProperty(ref _isMemoryExpanded, value);
                if (_isMemoryExpanded)
                {
                    updateInformations();
                }
            }
        }

        public InteractionRequest<IConfirmation> SetupRequest { get; set; }
        public DelegateCommand SetupCommand { get; private set; }
        /// <summary>
        /// Raises the setup interaction with an empty title and content. Whatever the view binds to
        /// SetupRequest decides what appears.
        /// </summary>
        private void Setup()
        {
            SetupRequest.Raise(new Confirmation { Title = "", Content = "" });
        }

        public DelegateCommand<string> NavigateCommand { get; private set; }
        /// <summary>
        /// A null path is ignored. The menu flags are updated first, then the page "W999" plus the
        /// path is requested in this device's region. For example, "Memory" becomes "W999Memory" in
        /// "MainRegion" plus the ID. The region views object and the hardware ID are passed as
        /// parameters, and the target page checks that same ID in IsNavigationTarget.
        /// </summary>
        private void Navigate(string navigatePath)
        {
            if (navigatePath != null)
            {
                updateMenu(navigatePath);

                var parameters = new NavigationParameters();
                parameters.Add("MainRegion", _mainRegionViews);
                parameters.Add("Hardware ID", _hardwareId);
                _regionManager.RequestNavigate(RegionName, "W999" + navigatePath, parameters);
            }
        }
        private void updateMenu(string navigatePath)
        {
            IsOverClockingChecked = (navigatePath == "OverClocking");
            IsMemoryChecked = (navigatePath == "Memory");
            IsMonitoringChecked = (navigatePath == "Monitoring");
            IsSystemChecked = (navigatePath == "SystemInfo");
            IsLcmSettingChecked = (navigatePath == "LcmSetting");

            _lastNavigation = navigatePath;
        }

        public DelegateCommand<string> SelectProfileCommand { get; private set; }
        /// <summary>
        /// Stores the slot index parsed from the string. Load is enabled only when that slot has
        /// data, while Save is always enabled. Text that isn't a number from 0 to 255 changes
        /// nothing, and the radio states are left to updateProfile.
        /// </summary>
        private void SelectProfile(string s)
        {
            byte index;
            if (byte.TryParse(s, out index))
            {
                _profileIndex = index;
                LoadCommand.IsActive = _profile.IsProfileData(index);
                SaveCommand.IsActive = true;
            }
        }
        private void updateProfile(byte index)
        {
            IsProfile1Checked = (index == 1);
            IsProfile2Checked = (index == 2);
            IsProfile3Checked = (index == 3);
            IsProfile4Checked = (index == 4);
            IsProfile5Checked = (index == 5);
            IsProfile6Checked = (index == 6);
            IsProfile7Checked = (index == 7);
            IsProfile8Checked = (index == 8);
            IsProfile9Checked = (index == 9);
        }

        public DelegateCommand LoadCommand { get; private set; }
        /// <summary>
        /// Does nothing for an empty slot. Otherwise the profile store loads the slot and
        /// ProfileLoaded is published with no payload, so other view models can react.
        /// </summary>
        private void Load()
        {
            if (_profile.IsProfileData(_profileIndex))
            {
                _profile.LoadProfile(_profileIndex);
                _eventAggregator.GetEvent<ProfileLoaded>()?.Publish();
            }
        }
        public DelegateCommand SaveCommand { get; private set; }
        /// <summary>
        /// Marks the slot available before writing it, then enables Load because the slot now holds
        /// data. _profileIndex is 0 until a slot is selected, and setProfileAvailable ignores 0.
        /// </summary>
        private void Save()
        {
            setProfileAvailable(_profileIndex);
            _profile.SaveProfile(_profileIndex);
            LoadCommand.IsActive = true;
        }

        /// <summary>
        /// Subscriptions are made first, and Load and Save are registered with the shared
        /// application commands. The init calls must keep this order: the hotkeys call Load, which
        /// uses the profile store that initialProfiles sets up.
        /// </summary>
        public MainViewModel(IEventAggregator ea, IRegionManager regionManager, IApplicationCommands applicationCommands)
        {
            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ProfileIndexChanged>()?.Subscribe(OnProfileIndexChanged);
            _eventAggregator?.GetEvent<SelectProfile>()?.Subscribe(SelectProfile);
            _eventAggregator?.GetEvent<WindowDragMove>()?.Subscribe(onWindowDragMove);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowClose);

            _regionManager = regionManager;

            IsOverClockingChecked = true;

            SetupRequest = new InteractionRequest<IConfirmation>();
            SetupCommand = new DelegateCommand(Setup);

            NavigateCommand = new DelegateCommand<string>(Navigate);

            SelectProfileCommand = new DelegateCommand<string>(SelectProfile);
            LoadCommand = new DelegateCommand(Load);
            applicationCommands.LoadCommand.RegisterCommand(LoadCommand);
            SaveCommand = new DelegateCommand(Save);
            applicationCommands.SaveCommand.RegisterCommand(SaveCommand);

            // Setting false skips the refresh in the setter. This matters because the timer does
            // not exist until initialInformations runs.
            IsClockExpanded = false;
            IsMemoryChecked = false;

            initialProfiles();
            initialHotKeys();
            initialInformations();
        }

        private void CheckFirmware()
        {
        }
        /// <summary>
        /// Profile index changes reach every main view. Only the view whose hardware ID matches
        /// updates its radio states.
        /// </summary>
        private void OnProfileIndexChanged(ProfileIndexChangedArgs args)
        {
            if (args.HardwareId == _hardwareId)
            {
                updateProfile(args.ProfileIndex);
            }
        }

        private bool UpdateData(bool bSaveAndValidate = true)
        {
            bool isCrossMultiplierEnable = false;

            if (bSaveAndValidate)
            {
                isCrossMultiplierEnable = true;
            }
            else
            {
                isCrossMultiplierEnable = true;
            }
            return isCrossMultiplierEnable;
        }

        /// <summary>
        /// Each of these lists stays null when the hardware controller isn't initialized, because
        /// initialInformations returns before building them.
        /// </summary>
        public ObservableCollection<InfoItemVM> CpuItems { get; set; }
        public ObservableCollection<InfoItemVM> ClockItems { get; set; }
        public ObservableCollection<InfoItemVM> MemoryItems { get; set; }

        private ELeetXCtrl _eLeetX;
        private ISupportCPU _cpu;
        private IMainboard _mainboard;
        private IMemory _memory;
        private SMBIOS _smbios;
        /// <summary>
        /// Core ratio bounds shown next to the multiplier. The lower bound is read once at start,
        /// and the upper bound is re-read on each refresh.
        /// </summary>
        private int _coreRatioMin;
        private int _coreRatioMax;
        private int _multiplier;
        private float _bclk;
        private Dictionary<int, string> _coreInfos = new Dictionary<int, string>();
        /// <summary>
        /// Only the memory rows whose values change over time. updateMemory refreshes these and
        /// leaves the other MemoryItems rows as they were built.
        /// </summary>
        private List<InfoItemVM> _memMonitors = new List<InfoItemVM>();
        private DispatcherTimer _timer;
        /// <summary>
        /// Returns at once when the controller isn't initialized, leaving the hardware fields and
        /// the timer null. UpdateMonitor runs before the lists are built so the first values shown
        /// are current, and the timer then fires every 1000 ms.
        /// </summary>
        private void initialInformations()
        {
            _eLeetX = ELeetXCtrl.Instance;
            if (!_eLeetX.IsInitialized) { return; }

            _mainboard = _eLeetX.Mainboard;
            _cpu = _eLeetX.CPU;
            _memory = _eLeetX.Memory;
            _smbios = SMBIOS.Instance;

            _cpu.UpdateMonitor();

            initialCpuInfo();

            initialClockInfo();

            initialMemoryInfo();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();
        }
        /// <summary>
        /// Does nothing without the timer, which is null when the controller was not initialized.
        /// With both sections closed the timer is stopped, and ticks cease until an expander setter
        /// calls back here and restarts it. Otherwise the CPU monitor is read once and only the
        /// open sections are refreshed.
        /// </summary>
        private void updateInformations()
        {
            if (_timer == null) { return; }

            if (!IsClockExpanded && !IsMemoryExpanded)
            {
                _timer.Stop();
                return;
            }
            else if (!_timer.IsEnabled) { _timer.Start(); }

            _cpu.UpdateMonitor();

            if (IsClockExpanded)
            {
                updateClock();
            }

            if (IsMemoryExpanded)
            {
                updateMemory();
            }
        }

        private void initialCpuInfo()
        {
            CpuItems = new ObservableCollection<InfoItemVM>();

            // The brand string comes from the first entry of the first CPUID list. For example, 8
            // cores and 16 threads show as "8 (16 Threads)".
            CpuItems.Add(new InfoItemVM("Spec.", _cpu.CPUIDs[0][0].BrandString));

            CpuItems.Add(new InfoItemVM("Cores", string.Format("{0} ({1} Threads)", _cpu.CoreCount, _cpu.ThreadCount)));

            CpuItems.Add(new InfoItemVM("Max TDP", _cpu.GenericCPU.MaxTDP.ToString() + " W"));

            CpuItems.Add(new InfoItemVM("TjMax", _cpu.TjMax.ToString() + " °C"));
            RaisePropertyChanged("CpuItems");
        }

        private void initialClockInfo()
        {
            // Fixed layout that the update methods index into: row 0 holds the multiplier, row 1
            // the BCLK, and each core gets a row from row 2 on, labelled with two digits such as
            // "Core #03". Values start empty and are filled by updateClock.
            ClockItems = new ObservableCollection<InfoItemVM>();

            ClockItems.Add(new InfoItemVM("Multiplier", ""));
            ClockItems.Add(new InfoItemVM("BCLK", ""));
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                string info = "Core #" + i.ToString("00");
                ClockItems.Add(new InfoItemVM(info, ""));
            }

            _coreRatioMin = _cpu.CoreRatioRange[0];

            updateClock();
        }
        private void updateClock()
        {
            // These indexes must match the row layout built in initialClockInfo.
            updateMultiplierInfo(0);
            updateBclkInfo(1);
            updateCoreInfo(2);

            RaisePropertyChanged("ClockItems");
        }
        /// <summary>
        /// Rewrites the row only when the upper ratio or the current multiplier has changed. For
        /// example, multiplier 36 with range 8 to 45 shows "x36 (8 - 45)". Both cached values start
        /// at 0, so if the hardware reports 0 for both, the row stays empty.
        /// </summary>
        private bool updateMultiplierInfo(int index)
        {
            bool isUpdated = false;

            if (_coreRatioMax != _cpu.CoreRatioRange[2])
            {
                _coreRatioMax = _cpu.CoreRatioRange[2];
                isUpdated = true;
            }
            if (_multiplier != _cpu.Multipliers[0])
            {
                _multiplier = _cpu.Multipliers[0];
                isUpdated = true;
            }
            if (isUpdated)
            {
                ClockItems[index].Info = string.Format("x{0} ({1} - {2})", _multiplier, _coreRatioMin, _coreRatioMax);
            }
            return isUpdated;
        }
        /// <summary>
        /// Caches the bus clock and rewrites the row only when it changes, so 100.0 shows as
        /// "100.00 MHz". A first reading of 0 leaves the row empty.
        /// </summary>
        private bool updateBclkInfo(int index)
        {
            if (_bclk != _cpu.BusClock)
            {
                _bclk = _cpu.BusClock;
                ClockItems[index].Info = _bclk.ToString("0.00") + " MHz";
                return true;
            }

            return false;
        }
        /// <summary>
        /// Core rows are rewritten on every call with no change check, and the method always
        /// returns true. Core i goes in row i plus the offset.
        /// </summary>
        private bool updateCoreInfo(int index)
        {
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                ClockItems[i + index].Info = getCoreInfo(i);
            }

            return true;
        }
        /// <summary>
        /// Pads each field to a fixed width so the rows line up. For example, 800 MHz, 1.2 V and 45
        /// °C give " 800 MHz | 1.200 V | 45 °C".
        /// </summary>
        private string getCoreInfo(int index)
        {
            return string.Format("{0,4} MHz | {1,5} V | {2,2} °C",
                _cpu.CoreClocks[index].ToString("0"),
                _cpu.CoreVoltages[index].ToString("0.000"),
                _cpu.CoreTemperatures[index]);
        }

        /// <summary>
        /// Builds the rows in this order: NB Frequency, DRAM Frequency if the memory frequency can
        /// be read, size from SMBIOS, the FSB:DRAM ratio if it can be read, then the timings. Only
        /// the two frequency rows go into _memMonitors for later refresh; the other rows are
        /// written once.
        /// </summary>
        private void initialMemoryInfo()
        {
            MemoryItems = new ObservableCollection<InfoItemVM>();

            var item = new InfoItemVM("NB Frequency", "");
            MemoryItems.Add(item);
            _memMonitors.Add(item);

            uint mFreq;
            var isGet = _memory.GetProperty(PropertyName.MemoryFrequency, out mFreq);
            if (isGet)
            {
                item = new InfoItemVM("DRAM Frequency", "");
                MemoryItems.Add(item);
                _memMonitors.Add(item);
            }

            MemoryItems.Add(new InfoItemVM("Size", Utility.ShowSize(_smbios.MemorySize)));

            uint mMul;
            isGet = _memory.GetProperty(PropertyName.MemoryMultiplier, out mMul);
            if (isGet)
            {
                // A multiplier of 12, for example, shows as "1: 12".
                MemoryItems.Add(new InfoItemVM("FSB:DRAM", "1: " + mMul.ToString()));
            }
            
            uint channel;
            // Timings are read from the channel reported as the first one. If that channel can't
            // be read, no timing rows are added.
            isGet = _memory.GetProperty(PropertyName.FirstChannelNumber, out channel);
            if (isGet)
            {
                var tpNames = _memory.GetTimingPropertyNames();
                for (int i = 0; i < tpNames.Count; i++)
                {
                    // Keeps the command rate plus every timing whose enum value lies between
                    // MemoryTRCD and MemoryTRAS inclusive, so which rows appear depends on the
                    // declared order of PropertyName.
                    if (tpNames[i] == PropertyName.CommandRate ||
                        (tpNames[i] >= PropertyName.MemoryTRCD && tpNames[i] <= PropertyName.MemoryTRAS)
                        )
                    {
                        string name;
                        string info;
                        // Each row takes the name and text returned by the memory layer, and
                        // timings it cannot read are skipped.
                        bool isGetTiming = _memory.GetTimingProperty(channel, tpNames[i], out name, out info);
                        if (isGetTiming)
                        {
                            MemoryItems.Add(new InfoItemVM(name, info));
                        }
                    }
                }
            }

            updateMemory();
        }
        /// <summary>
        /// Matches rows by their label text, so these labels must stay identical to those in
        /// initialMemoryInfo or the row stops refreshing.
        /// </summary>
        private void updateMemory()
        {
            foreach (var mon in _memMonitors)
            {
                switch (mon.Name)
                {
                    case "NB Frequency":
                        mon.Info = getClockInfo(_cpu.MeshClock);
                        break;
                    case "DRAM Frequency":
                        uint mFreq;
                        _memory.GetProperty(PropertyName.MemoryFrequency, out mFreq);
                        // The raw reading is divided by 1000, so 1600000 shows as "1600.00 MHz".
                        mon.Info = getClockInfo(mFreq / 1000.0f);
                        break;
                    default:
                        break;
                }
            }

            RaisePropertyChanged("MemoryItems");
        }

        private string getClockInfo(float value)
        {
            return value.ToString("0.00") + " MHz";
        }

        private void timerTick(object sender, EventArgs e)
        {
            updateInformations();
        }

        /// <summary>
        /// Stops the timer while the window is being dragged. When dragging ends,
        /// updateInformations refreshes at once and restarts the timer only if a section is
        /// expanded.
        /// </summary>
        private void onWindowDragMove(bool isDragMove)
        {
            if (isDragMove)
            {
                _timer?.Stop();
            }
            else
            {
                updateInformations();
            }
        }

        public ObservableCollection<bool> IsProfileDatas { get; set; }

        private ELeetXProfile _profile;
        /// <summary>
        /// Selected slot shared by Load and Save. Only SelectProfile sets it, and it is 0 until
        /// then.
        /// </summary>
        private int _profileIndex;

        /// <summary>
        /// Checks slots 0 to 9 in the profile store. Slot 0 is checked too but has no availability
        /// flag, so only slots 1 to 9 show up.
        /// </summary>
        private void initialProfiles()
        {
            _profile = ELeetXProfile.Instance;                

            for (int i = 0; i < 10; i++)
            {
                if (_profile.IsProfileData(i))
                {
                    setProfileAvailable(i);
                }
            }
        }
        /// <summary>
        /// Indexes outside 1 to 9 fall through to default and change nothing.
        /// </summary>
        private void setProfileAvailable(int index)
        {
            switch (index)
            {
                case 1:
                    IsProfile1Available = true;  
                    break;
                      
                case 2: 
                    IsProfile2Available = true;
                    break;
                      
                case 3: 
                    IsProfile3Available = true;
                    break;
                      
                case 4: 
                    IsProfile4Available = true;
                    break;
                      
                case 5: 
                    IsProfile5Available = true;
                    break;
                      
                case 6: 
                    IsProfile6Available = true;
                    break;
                      
                case 7: 
                    IsProfile7Available = true;
                    break;
                      
                case 8: 
                    IsProfile8Available = true;
                    break;
                      
                case 9:
                    IsProfile9Available = true;
                    break;
                default: break;
            }
        }

        private Dictionary<HotKey, int> _profileHotKeys;
        /// <summary>
        /// Registers Alt plus a digit for slots 1 to 9 on both the numeric keypad and the main key
        /// row. Both key ranges are contiguous in the Key enum, so adding 1 moves to the next
        /// digit. For i = 3 the keys are NumPad3 and D3, both mapped to slot 3, giving 18 hotkeys
        /// in all.
        /// </summary>
        private void initialHotKeys()
        {
            _profileHotKeys = new Dictionary<HotKey, int>();

            Key key = Key.NumPad0;
            Key key2 = Key.D0;
            for (int i = 1; i < 10; i++)
            {
                key += 1;
                HotKey hotKey = new HotKey(key, HotKey.KeyModifier.Alt, onProfileHotKey, true);
                _profileHotKeys.Add(hotKey, i);

                key2 += 1;
                hotKey = new HotKey(key2, HotKey.KeyModifier.Alt, onProfileHotKey, true);
                _profileHotKeys.Add(hotKey, i);
            }
        }
        /// <summary>
        /// Acts like clicking a slot and then loading it. The radio state, selected index and
        /// command states are updated, then Load runs, which does nothing for an empty slot.
        /// </summary>
        private void onProfileHotKey(HotKey hotKey)
        {
            if (_profileHotKeys.ContainsKey(hotKey))
            {
                int index = _profileHotKeys[hotKey];

                updateProfile((byte)index);
                SelectProfile(index.ToString());
                Load();
            }
        }
        /// <summary>
        /// Disposes each hotkey object when the window closes.
        /// </summary>
        private void onWindowClose()
        {
            foreach (var key in _profileHotKeys.Keys)
            {
                key.Dispose();
            }
        }

        /// <summary>
        /// Prism reuses this instance only for navigation requests that carry the same hardware ID.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters["Hardware ID"] as string == _hardwareId;
        }

        /// <summary>
        /// Notifies the shared region views object and stops the timer. The timer is null when the
        /// controller was not initialized.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _mainRegionViews?.Notify(navigationContext);

            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// A new hardware ID rebinds this view to that device's region and marks it initialized,
        /// while the same ID again changes nothing. Load and Save stay inactive until a slot is
        /// picked, the last page is shown again, and the info lists are refreshed if the timer
        /// exists.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                if (_hardwareId != navigationContext.Parameters["Hardware ID"] as string)
                {
                    _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
                    RegionName = "MainRegion" + _hardwareId;
                    IsInitialized = true;
                }
            }

            LoadCommand.IsActive = false;
            SaveCommand.IsActive = false;
            Navigate(_lastNavigation);

            if (_timer != null)
            {
                updateInformations();
            }
        }
    }
}
