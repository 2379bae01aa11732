/*
 * Custom dialog whose OK and Cancel buttons and message text are exposed for callers to configure.
 * Each button records its result in Result and closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxdaBex.Views
{
	/// <summary>
	/// Interaction logic for MyMessageBox.xaml
	/// </summary>
	public partial class MyMessageBox : Window
	{
		public MyMessageBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stays at its default None if the window is closed without either button.
		/// </summary>
		public MessageBoxResult Result { get; set; }

		public Button BtnOK
		{
			get { return btnOk; }
		}

		public Button BtnCancel
		{
			get { return btnCancel; }
		}

		public TextBlock Message
		{
			get { return tbkMessage; }
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			Result = MessageBoxResult.OK;
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Result = MessageBoxResult.Cancel;
			Close();
		}
	}
}
