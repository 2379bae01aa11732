/*
 * Shell window code-behind. A tray icon stands in for the window while it is minimized, and a
 * background loop waits on a named event that a second launch signals to bring this window back.
 * It also handles the settings-deletion event published for unhandled exceptions: it deletes any
 * configuration file it can locate, asks the user, then restarts or shuts down. The constructor
 * puts the aggregator into AppProperties first, so App's exception handler can reach these
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using IxdaBex.Core;
using IxdaBex.Core.Events;
using Prism.Events;
using IxdaBex.Properties;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using MenuItem = System.Windows.Forms.MenuItem;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using System.Threading;
using System.Threading.Tasks;
using MyNetLibrary.Extension;
using IxdaBex.ViewModels;

namespace IxdaBex.Views
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Same name as the event a duplicate launch sets in MainWindowViewModel. Manual reset
		/// keeps it signalled until the loop resets it.
		/// </summary>
		EventWaitHandle restoreWindowEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\ELeetX1");
		
		private readonly IEventAggregator _eventAggregator;
		private NotifyIcon _notifyIcon = new NotifyIcon();
		private ContextMenu _contextMenu = new ContextMenu();
		private List<MenuItem> _profileMenuItems = new List<MenuItem>();

		public MainWindow(IEventAggregator ea)
		{
			AppProperties.MainIEventAggregator = ea;
			ea.GetEvent<DeleteSettingsFile>()?.Subscribe(onDeleteSettingsFile);
			ea.GetEvent<RestartApplication>()?.Subscribe(onRestartApplication);
			InitializeComponent();
			// Not awaited; its continuations resume on the UI thread, so window properties can be
			// changed there.
			RestoreWindowAsync(restoreWindowEvent);
			
			_eventAggregator = ea;
		}

		private async Task RestoreWindowAsync(EventWaitHandle eventWaitHandle)
		{
			while (true)
			{
				await eventWaitHandle.ToTask();
				// A hidden window is shown, and a visible one is brought forward by setting
				// Topmost and restoring its old value. Reset then re-arms the wait.
				if (!IsVisible)
				{
					showWindow(null, null);
				}
				else
				{
					bool onTop = this.Topmost;
					this.Topmost = true;
					this.Topmost = onTop;
				}
				eventWaitHandle.Reset();
			}
		}

		private void onDeleteSettingsFile(Object ex)
		{
			string exceptionMessage = "";
			string path = "";
			bool isAnyErrorFileExist = false;
			ConfigurationErrorsException e;
			// The argument is either the configuration exception itself or an exception wrapping
			// one. Otherwise settings are reset and saved, and the per-user config file, if
			// present, is chosen for deletion; a ConfigurationErrorsException from that attempt
			// becomes the one inspected.
			if ((e = ex as ConfigurationErrorsException) == null)
			{
				Exception outerException = ex as Exception;
				exceptionMessage = outerException.Message;
				e = outerException.InnerException as ConfigurationErrorsException;
				
				if (e == null)
				{
					try
					{
						Settings.Default.Reset();
						Settings.Default.Save();
						path = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
						if (System.IO.File.Exists(path))
						{
							isAnyErrorFileExist = true;
						}
					}
					catch (ConfigurationErrorsException ex2)
					{
						e = ex2;
					}
				}
			}

			// The file to delete is the exception's Filename if it exists, else its inner
			// configuration exception's Filename. An outer message captured earlier is kept.
			if (e != null)
			{
				if (exceptionMessage == "")
				{
					exceptionMessage = e.Message;
				}

				if (e.Filename != null && System.IO.File.Exists(e.Filename))
				{
					path = e.Filename;
					isAnyErrorFileExist = true;
				}
				if (!isAnyErrorFileExist)
				{
					string innerPath = (e.InnerException as ConfigurationErrorsException)?.Filename;
					if (innerPath != null && System.IO.File.Exists(innerPath))
					{
						path = innerPath;
						isAnyErrorFileExist = true;
					}
				}
			}
			if (isAnyErrorFileExist)
			{
				File.Delete(path);
			}
			var eventAggregator = AppProperties.MainIEventAggregator;
			// OK publishes RestartApplication, handled below; Cancel publishes WindowsClosing and
			// shuts down.
			if (MessageBoxResult.OK == MessageBox.Show(
				String.Format("My exception mseeage: {0}", exceptionMessage),
				"ELEET X1",
				MessageBoxButton.OKCancel))
			{
				eventAggregator?.GetEvent<RestartApplication>()?.Publish();
				return;
			}

			eventAggregator?.GetEvent<WindowsClosing>()?.Publish();
			Application.Current.Shutdown();
		}

		private void onRestartApplication()
		{
			// The mutex is released before the new process starts, so that process does not see
			// itself as a duplicate and exit.
			if(MainWindowViewModel.AppMutex != null)
			{
				MainWindowViewModel.AppMutex.Close();
				MainWindowViewModel.AppMutex.Dispose();
			}

			AppProperties.MainIEventAggregator?.GetEvent<WindowsClosing>()?.Publish();
			Application.Current.Shutdown();
			Process.Start(Application.ResourceAssembly.Location);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			initialNotifyIcon();
			AppProperties.IsStartMinimized = Settings.Default.IsStartMinimized;
			// With start-minimized set, the window goes straight to the tray and stays out of the
			// taskbar.
			if (Settings.Default.IsStartMinimized)
			{
				WindowState = WindowState.Minimized;
				_notifyIcon.Visible = true;
				this.ShowInTaskbar = false;
				this.Hide();
			}
		}

		private void Window_StateChanged(object sender, EventArgs e)
		{
			// However the window is minimized, it is hidden and swapped for the tray icon;
			// showWindow reverses these steps.
			if (WindowState == WindowState.Minimized)
			{
				_notifyIcon.Visible = true;
				this.ShowInTaskbar = false;
				this.Hide();
			}
		}

		private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Listeners get true before the blocking DragMove and false on button release.
			_eventAggregator?.GetEvent<WindowDragMove>()?.Publish(true);
			DragMove();
		}

		private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_eventAggregator?.GetEvent<WindowDragMove>()?.Publish(false);
		}

		private void BtnMinimize_Click(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			// Shared with the tray Exit item. The icon is disposed so it does not linger in the
			// tray, and WindowsClosing is published before the window closes.
			Settings.Default.Save();
			this._notifyIcon.Dispose();
			_eventAggregator?.GetEvent<WindowsClosing>()?.Publish();
			this.Close();
		}

		private void initialNotifyIcon()
		{
			this._notifyIcon.Icon = new Icon(Application.GetResourceStream(new System.Uri(@"/Views/Resource/ELEET X1.ico", UriKind.Relative)).Stream);
			this._notifyIcon.Text = "JALNOVEX ELEET X1";
			this._notifyIcon.MouseClick += notifyIcon_MouseClick;
			// The icon appears only while the window is minimized or hidden.
			this._notifyIcon.Visible = false;
			if (initialContextMenu())
			{
				this._notifyIcon.ContextMenu = this._contextMenu;
			}
		}

		private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Right clicks are left to the context menu; any other button restores the window.
			if (e.Button == MouseButtons.Right) return;


			showWindow(null, null);
		}

		private void showWindow(object sender, EventArgs e)
		{
			// Only a minimized window is re-shown, but Activate always runs to bring it to the
			// foreground.
			if (this.WindowState == WindowState.Minimized)
			{
				this.Show();
				this._notifyIcon.Visible = false;
				this.ShowInTaskbar = true;
				this.WindowState = WindowState.Normal;
			}
			this.Activate();
		}

		private bool initialContextMenu()
		{
			MenuItem item;
			item = new MenuItem("Go to JALNOVEX Website", toWebsite);
			this._contextMenu.MenuItems.Add(item);

			item = new MenuItem("Exit", onExit);
			this._contextMenu.MenuItems.Add(item);
			return true;
		}

		private void OnProfileIndexChanged(byte index)
		{
			foreach (MenuItem parentMenu in _contextMenu.MenuItems)
			{
				if (parentMenu.Text == "Switch to Profile")
				{
					foreach (MenuItem menu in parentMenu.MenuItems)
					{
						// The index is 1-based: index 2 checks the second item of a "Switch to
						// Profile" submenu and unchecks the rest, and index 0 unchecks all.
						menu.Checked = (menu.Index == (index - 1));
					}
				}
			}
		}

		private void toWebsite(object sender, EventArgs e)
		{
			ProcessStartInfo psi = new ProcessStartInfo("https://www.jalnovex.com");
			Process.Start(psi);
		}

		private void onExit(object sender, EventArgs e)
		{
			BtnClose_Click(null, null);
		}
	}
}
