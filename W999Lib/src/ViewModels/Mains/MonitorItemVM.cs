/*
 * One monitoring row: the sensor's name and its formatted value, refreshed each time the sensor is
 * updated.
 */
using Prism.Mvvm;
using W999Lib.Hardware.Mainboard;

namespace W999Lib.ViewModels.Mains
{
    class MonitorItemVM : BindableBase
    {
        readonly Sensor _sensor;

        public MonitorItemVM(Sensor sensor)
        {
            _sensor = sensor;
            _sensor.ValueChanged += (s, e) => RaisePropertyChanged(nameof(Value));
        }

        public string Name => _sensor.Name;

        public string Value => _sensor.ValueText;
    }
}
