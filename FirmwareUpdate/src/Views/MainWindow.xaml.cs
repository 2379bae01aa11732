using System.Windows;

namespace FirmwareUpdate.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
      public MainWindow() {
            InitializeComponent();
      }
        /// <summary>
        /// The Close button is enabled only while IsCloseEnable is true, so the window stays open
        /// during an update.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // ----- DONT ALLOW EXIT UNLESS BUTTON IS ENABLED ----- //
            if (!btnClose.IsEnabled) { e.Cancel = true; }
        }
    }
}
