/*
 * One editable row for an IVoltageCtrl, shown as a plain list (Normal), an adaptive/override
 * target (Target) or an adaptive offset (Offset). A Target row and an Override-capable Offset row
 * of the same control share GroupName, so their radio buttons form one pair: Target checked means
 * adaptive, Offset checked means override. Changing the selection writes the chosen string into
 * the control's VoltageUI or OffsetUI at once and raises VoltageChanged; UiToCtrl and UpdateUI
 * copy state to and from the control in bulk. Rows with a monitor turn on the control's live
 * reading and mirror it in Monitor.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using W999Lib.Hardware;

namespace W999Lib.ViewModels.Mains
{
    class VoltageItemVM : BindableBase
    {
        public enum VoltageType
        {
            Normal,
            Target,
            Offset,
        }

        public event EventHandler<int> VoltageChanged;

        public IVoltageCtrl VolCtrl { get; private set; }

        public VoltageType VolType { get; private set; }

        /// <summary>
        /// A monitored row turns the control's reading on right away and keeps Monitor in step
        /// through MonitorChanged.
        /// </summary>
        public VoltageItemVM(IVoltageCtrl control, VoltageType type, bool supportMonitor)
        {
            VolCtrl = control;
            VolType = type;

            IsMonitorVisible = supportMonitor;
            if (supportMonitor)
            {
                control.IsMonitoring = true;
                Monitor = control.Monitor;
                control.MonitorChanged += monitorChangedHandler;
            }

            initialUI();
        }

        void initialUI()
        {
            switch (VolType)
            {
                case VoltageType.Target:
                    initialTarget();
                    break;
                case VoltageType.Offset:
                    initialOffset();
                    break;
                default:
                    initialNormal();
                    break;
            }
        }

        void initialNormal()
        {
            Name = VolCtrl.Name;
            IsNameVisible = true;

            VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.Default));
            IsItemsVisible = true;
            // The index is stored in the field, bypassing the setter, so construction raises no
            // VoltageChanged; the control's VoltageUI is written explicitly on the next line
            // instead.
            _selectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default);
            VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
        }

        /// <summary>
        /// Update UI (call when reset)
        /// </summary>
        public void UpdateUI(bool isDefault = false)
        {
            switch(VolType)
            {
                case VoltageType.Normal:
                    SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default, isDefault);
                    break;
                case VoltageType.Target:
                    // Defaults select the adaptive list; otherwise the mode comes from
                    // IsOverrideUI. Setting IsChecked swaps the list and picks an index through
                    // updateCombo before the index is set again here.
                    IsChecked = isDefault || !VolCtrl.IsOverrideUI;
                    SelectedIndex = VolCtrl.GetItemsIndex(IsChecked ? ControlMode.AdaptiveTarget : ControlMode.OverrideTarget, isDefault);
                    break;
                case VoltageType.Offset:
                    // Offset rows mirror the override choice, which hides or shows their list
                    // through updateCombo.
                    IsChecked = VolCtrl.IsOverrideUI;
                    SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, isDefault);
                    break;
            }
        }

        void updateVoltageUI()
        {
            switch (VolType)
            {
                case VoltageType.Normal:
                case VoltageType.Target:
                    // Target and Normal rows write the voltage string, Offset rows the offset
                    // string; the index must lie within the current VoltageItems.
                    VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
                    break;
                case VoltageType.Offset:
                    VolCtrl.OffsetUI = VoltageItems[_selectedIndex];
                    break;
            }
        }

        public void UiToCtrl()
        {
            // Only target rows carry the adaptive/override choice: checked means adaptive, so
            // IsOverrideUI is its inverse.
            if(VolType == VoltageType.Target)
                VolCtrl.IsOverrideUI = !_isChecked;
            updateVoltageUI();
        }

        #region Monitor

        void monitorChangedHandler(object sender, string e)
        {
            Monitor = e;
        }

        public bool IsMonitor
        {
            get { return VolCtrl.IsMonitoring; }
            set { VolCtrl.IsMonitoring = value; }
        }

        #endregion

        #region Target

        void initialTarget()
        {
            Name = VolCtrl.Name + " Target Voltage";
            IsNameVisible = true;

            _targetAdaptiveItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.AdaptiveTarget));
            _targetOverrideItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.OverrideTarget));
            // Both lists are built once and swapped when the radio changes; the one shown first
            // matches the control's IsOverride.
            VoltageItems = VolCtrl.IsOverride ? _targetOverrideItems : _targetAdaptiveItems;
            IsItemsVisible = true;
            var cm = VolCtrl.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
            _selectedIndex = VolCtrl.GetItemsIndex(cm);

            GroupName = VolCtrl.Name;
            RadioName = "Adaptive";
            IsRadioVisible = true;
            // Field assignment avoids the IsChecked setter, which would run updateCombo and raise
            // VoltageChanged during construction.
            _isChecked = !VolCtrl.IsOverride;

            VolCtrl.IsOverrideUI = VolCtrl.IsOverride;
            VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
        }

        ObservableCollection<string> _targetAdaptiveItems;
        ObservableCollection<string> _targetOverrideItems;

        #endregion

        #region Offset

        void initialOffset()
        {
            Name = VolCtrl.Name + " Offset Voltage";
            // When the control is in override, the offset row starts hidden and its index comes
            // from GetItemsIndex with the second argument true.
            IsNameVisible = !VolCtrl.IsOverride;

            VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.AdaptiveOffset));
            IsItemsVisible = !VolCtrl.IsOverride;
            _selectedIndex = VolCtrl.IsOverride ? VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, true) :
                VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset);

            // Only controls whose mode is Override offer the "Override" radio on this row.
            if (VolCtrl.ControlMode == ControlMode.Override)
            {
                GroupName = VolCtrl.Name;
                RadioName = "Override";
                IsRadioVisible = true;
                _isChecked = VolCtrl.IsOverride;
            }

            VolCtrl.OffsetUI = VoltageItems[_selectedIndex];
        }

        #endregion

        /// <summary>
        /// Reacts to a radio change. For a target row, isDefault is true when the chosen mode
        /// differs from the control's IsOverride, e.g. Adaptive checked while IsOverride is true.
        /// </summary>
        void updateCombo()
        {
            switch (VolType)
            {
                case VoltageType.Target:
                    VolCtrl.IsOverrideUI = !IsChecked;
                    VoltageItems = IsChecked ? _targetAdaptiveItems : _targetOverrideItems;
                    RaisePropertyChanged(nameof(VoltageItems));

                    var cm = IsChecked ? ControlMode.AdaptiveTarget : ControlMode.OverrideTarget;
                    bool isDefault = (IsChecked && VolCtrl.IsOverride) || (!IsChecked && !VolCtrl.IsOverride);
                    SelectedIndex = VolCtrl.GetItemsIndex(cm, isDefault);
                    break;
                case VoltageType.Offset:
                    // Offset rows hide name and list while override is checked; when shown again
                    // the index is looked up with isDefault equal to IsOverride.
                    IsNameVisible = !IsChecked;
                    IsItemsVisible = !IsChecked;
                    if (IsItemsVisible)
                    {
                        isDefault = VolCtrl.IsOverride;
                        SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, isDefault);
                    }
                    break;
            }
        }

        public string Name { get; private set; }

        bool _isNameVisible;

        public bool IsNameVisible
        {
            get { return _isNameVisible; }
            set { SetProperty(ref _isNameVisible, value); }
        }

        string _monitor;

        public string Monitor
        {
            get { return _monitor; }
            set { SetProperty(ref _monitor, value); }
        }

        bool _isMonitorVisible;

        public bool IsMonitorVisible
        {
            get { return _isMonitorVisible; }
            set { SetProperty(ref _isMonitorVisible, value); }
        }

        public ObservableCollection<string> VoltageItems { get; private set; }

        int _selectedIndex;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set {
                // Negative indexes, such as -1 from a list losing its selection, are ignored; only
                // a real change writes the control and raises VoltageChanged.
                if (value < 0)
                    return;

                if (_selectedIndex != value)
                {
                    SetProperty(ref _selectedIndex, value);
                    updateVoltageUI();
                    VoltageChanged?.Invoke(this, _selectedIndex);
                }
            }
        }

        bool _isItemsVisible;

        public bool IsItemsVisible
        {
            get { return _isItemsVisible; }
            set { SetProperty(ref _isItemsVisible, value); }
        }

        public string GroupName { get; private set; }

        public string RadioName { get; private set; }

        public bool IsRadioVisible { get; private set; }

        bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set {
                // Unlike SelectedIndex this always runs updateCombo and raises VoltageChanged,
                // even when the value is unchanged.
                SetProperty(ref _isChecked, value);
                updateCombo();
                VoltageChanged?.Invoke(this, _selectedIndex);
            }
        }
    }
}
