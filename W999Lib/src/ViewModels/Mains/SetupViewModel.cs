/*
 * Backs the settings dialog for starting with the OS, starting minimized, the online-update period
 * and a check-now action. Values come from AppProperties and the UpdateOnLine singleton and are
 * reloaded each time Prism sets Notification, so edits left by Cancel are not seen on the next
 * opening. OK publishes the two startup flags as events, stores the update period only when it
 * changed, and closes the dialog.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using IxdaBex.Core;
using IxdaBex.Core.Events;
using W999Lib.Models;

namespace W999Lib.ViewModels.Mains
{
    public class SetupViewModel : BindableBase, IInteractionRequestAware
    {
        readonly IEventAggregator _eventAggregator;

        UpdateOnLine _updateOnLine;

        bool _isStartWithOS = AppProperties.IsStartWithOS;
        bool _isStartMinimized = AppProperties.IsStartMinimized;

        public bool IsStartWithOS
        {
            get { return _isStartWithOS; }
            set { SetProperty(ref _isStartWithOS, value); }
        }

        public bool IsStartMinimized
        {
            get { return _isStartMinimized; }
            set { SetProperty(ref _isStartMinimized, value); }
        }

        public ObservableCollection<string> Languages { get; private set; }

        public ObservableCollection<string> UpdatePeriods { get; private set; }

        int _updateIndex;
        /// <summary>
        /// Period last stored in UpdateOnLine, used to skip writing an unchanged value; 2 is the
        /// "On startup daily" entry of UpdatePeriods.
        /// </summary>
        int _updateIndexReal = 2;

        string _lastUpdate = "";

        bool _isCheckNowEnable = true;

        public DelegateCommand OKCommand { get; set; }

        /// <summary>
        /// The startup flags leave this class only as published events; the update period is
        /// written directly.
        /// </summary>
        private void OK()
        {
            _eventAggregator?.GetEvent<StartMinimized_Changed>()?.Publish(_isStartMinimized);
            _eventAggregator?.GetEvent<StartWithOS_Changed>()?.Publish(_isStartWithOS);
            applyUpdatePeriod();
            FinishInteraction?.Invoke();
        }

        public DelegateCommand CancelCommand { get; set; }

        private void Cancel()
        {
            FinishInteraction?.Invoke();
        }

        public SetupViewModel(IEventAggregator ea)
        {
            _eventAggregator = ea;

            Languages = new ObservableCollection<string>()
            {
                "English",
            };

            UpdatePeriods = new ObservableCollection<string>()
            {
                "Never",
                "On startup",
                "On startup daily",
                "On startup weekly",
                "On startup monthly",
            };

            OKCommand = new DelegateCommand(OK);
            CancelCommand = new DelegateCommand(Cancel);

            initialUpdate();
        }

        void initialUpdate()
        {
            _updateOnLine = UpdateOnLine.Instance;
            _updateOnLine.IsCheckNow += checkNowHandler;

            _updateIndexReal = (int)_updateOnLine.UpdateIndex;

            UpdateIndex = _updateIndexReal;
            LastUpdate = _updateOnLine.LastUpdate;
            CmdCheckNow = new DelegateCommand(ClickCheckNow);
        }

        public int UpdateIndex
        {
            get { return _updateIndex; }
            set { SetProperty(ref _updateIndex, value); }
        }

        /// <summary>
        /// With isDefault the index becomes 2 and the bound UpdateIndex follows; UpdateOnLine is
        /// written only when the index differs from the stored one, e.g. 3 after a stored 2 writes
        /// 3, while a repeated 2 writes nothing.
        /// </summary>
        void applyUpdatePeriod(bool isDefault = false)
        {
            int index = _updateIndex;
            if (isDefault)
                index = 2;
            if (index != _updateIndex)
                UpdateIndex = index;

            if (index == _updateIndexReal)
                return;

            _updateOnLine.UpdateIndex = (uint)index;
            _updateIndexReal = index;
        }

        public string LastUpdate
        {
            get { return _lastUpdate; }
            set { SetProperty(ref _lastUpdate, value); }
        }

        public DelegateCommand CmdCheckNow { get; set; }

        /// <summary>
        /// async void so it can serve as the command action; LastUpdate is refreshed after the
        /// check completes.
        /// </summary>
        public async void ClickCheckNow()
        {
            await _updateOnLine.CheckNowAsync();
            LastUpdate = _updateOnLine.LastUpdate;
        }

        public bool IsCheckNowEnable
        {
            get { return _isCheckNowEnable; }
            set { SetProperty(ref _isCheckNowEnable, value); }
        }

        /// <summary>
        /// The check-now button is disabled while the event argument is true.
        /// </summary>
        private void checkNowHandler(object sender, bool e)
        {
            IsCheckNowEnable = !e;
        }

        /// <summary>
        /// Reset from stored settings on each dialog opening, so values left by Cancel are
        /// discarded; _updateIndexReal follows so OK compares against the stored period.
        /// </summary>
        public INotification Notification
        {
            get { return _notification; }
            set {
                _notification = value;
                IsStartMinimized = AppProperties.IsStartMinimized;
                IsStartWithOS = AppProperties.IsStartWithOS;

                UpdateIndex = (int)_updateOnLine.UpdateIndex;
                _updateIndexReal = UpdateIndex;
                LastUpdate = _updateOnLine.LastUpdate;
            }
        }

        INotification _notification;

        public Action FinishInteraction { get; set; }
    }
}
