/*
 * Builds voltage, temperature and fan lists from the mainboard's monitor collections once, at
 * construction. While the page is shown, a one-second timer calls Update on the mainboard's first
 * sub-hardware. When the hardware controller isn't initialized, construction stops early and the
 * lists and timer stay null.
 */
using Prism.Mvvm;
using Prism.Regions;
using System;

using System.Collections.ObjectModel;
using System.Windows.Threading;
using W999Lib.Models;
using W999Lib.Hardware.Mainboard;

namespace W999Lib.ViewModels.Mains
{
    class MonitoringViewModel : BindableBase, INavigationAware
    {
        public ObservableCollection<MonitorItemVM> VoltageItems { get; set; }
        public ObservableCollection<MonitorItemVM> TempItems { get; set; }
        public ObservableCollection<MonitorItemVM> FanItems { get; set; }

        private string _hardwareId;

        private ELeetXCtrl _eLeetX;
        private IMainboard _mainboard;

        private DispatcherTimer _timer;

        public MonitoringViewModel()
        {
            onInitialize();
        }
        private void onInitialize()
        {
            _eLeetX = ELeetXCtrl.Instance;
            if (!_eLeetX.IsInitialized) { return; }
            _mainboard = _eLeetX.Mainboard;

            _mainboard.Mainboard.SubHardware[0].Update();

            VoltageItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.VoltageMonitors.Count; i++)
            {
                VoltageItems.Add(new MonitorItemVM(_mainboard.VoltageMonitors[i]));
            }
            RaisePropertyChanged("VoltageItems");

            TempItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.TemperatureMonitors.Count; i++)
            {
                TempItems.Add(new MonitorItemVM(_mainboard.TemperatureMonitors[i]));
            }
            RaisePropertyChanged("TempItems");

            FanItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.FanMonitors.Count; i++)
            {
                FanItems.Add(new MonitorItemVM(_mainboard.FanMonitors[i]));
            }
            RaisePropertyChanged("FanItems");

            // The timer is created here but not started. OnNavigatedTo starts it and
            // OnNavigatedFrom stops it, so updates run only while the page is shown.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
        }

        private void timerTick(object sender, EventArgs e)
        {
            _mainboard.Mainboard.SubHardware[0].Update();
        }

        /// <summary>
        /// Instances are reused only for navigation that carries the same hardware ID.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters["Hardware ID"] as string == _hardwareId;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// The ID is stored whenever it is present. One tick runs straight away so readings are
        /// current on arrival, rather than after the first second.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }

            if (_timer != null)
            {
                timerTick(null, null);
                _timer.Start();
            }
        }
    }
}
