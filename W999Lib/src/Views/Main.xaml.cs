using System.Windows;
using System.Windows.Controls;
using Prism.Interactivity.InteractionRequest;
using W999Lib.ViewModels;
using W999Lib.ViewModels.Mains;
using W999Lib.Views.Mains;

namespace W999Lib.Views
{
    public partial class Main : UserControl
    {
        public Main()
        {
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is MainViewModel vm)
                    vm.SetupRequest.Raised += onSetupRequest;
            };
            InitializeComponent();
        }

        /// <summary>
        /// Shows the Setup dialog as Prism's popup does: its view model gets the notification and a
        /// way to close, and the request's callback runs once the dialog is closed.
        /// </summary>
        void onSetupRequest(object sender, InteractionRequestedEventArgs e)
        {
            var view = new Setup();
            var window = new Window
            {
                Title = "Setup",
                Content = view,
                Owner = Window.GetWindow(this),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            if (view.DataContext is IInteractionRequestAware aware)
            {
                aware.Notification = e.Context;
                aware.FinishInteraction = window.Close;
            }
            window.ShowDialog();
            e.Callback?.Invoke();
        }
    }
}
