/*
 * Main window view model. It enforces a single running instance, optionally routes Debug output to
 * a log file, and wires the commands. When an Initialized event delivers a detected product, the
 * product is added to the list and its view is navigated into the content region with its hardware
 * ID and an exit callback. A null product instead shows an error dialog and shuts down.
 * Start-minimized and start-with-OS toggles arrive as events, are persisted to user settings or
 * the registry, and are mirrored into AppProperties.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using IxdaBex.Core;
using IxdaBex.Core.Events;
using IxdaBex.Models;
using IxdaBex.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

namespace IxdaBex.ViewModels
{
	public class MainWindowViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IRegionManager _regionManager;
		/// <summary>
		/// Held for the process lifetime so later launches find the name taken; the restart handler
		/// in MainWindow releases it before starting a new process.
		/// </summary>
		public static Mutex AppMutex = null;

		private IApplicationCommands _applicationCommands;
		public IApplicationCommands ApplicationCommands
		{
			get { return _applicationCommands; }
			set { SetProperty(ref _applicationCommands, value); }
		}

		public string ProductVersion
		{
			get
			{
				string[] resultVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.');
				if (resultVersion.Length == 4)
				{
					if (resultVersion[0] == "0")
					{
						return String.Format("v{0}.{1}.{2}", resultVersion[0], resultVersion[1], resultVersion[2]);
					}
					if (resultVersion[3] == "0")
					{
						return String.Format("v{0}.{1}.{2}", resultVersion[0], resultVersion[1], resultVersion[2]);
					}
					return String.Format("v{0}.{1}.{2}.{3}", resultVersion[0], resultVersion[1], resultVersion[2], resultVersion[3]);
				}
				return String.Format("v0.0.0");
			}
		}

		public bool IsInitialized { get; private set; } = false;

		private string _navigationPath = "Main";
		private string _lastNavigation = "Main";

		private ObservableCollection<ProductInfo> _productInfos = new ObservableCollection<ProductInfo>();
		public ObservableCollection<ProductInfo> ProductInfos
		{
			get { return _productInfos; }
			set { SetProperty(ref _productInfos, value); }
		}

		public DelegateCommand JalnovexLogoCommand { get; private set; }
		private void JalnovexLogo()
		{
			System.Diagnostics.Process.Start("https://www.jalnovex.com/");
		}
		
		public DelegateCommand<Object> NavigateCommand { get; private set; }
		private void Navigate(Object param)
		{
			// Parameters that are not a ProductInfo are ignored; the target view receives the exit
			// callback and hardware ID under the keys shown.
			if (param is ProductInfo productInfo)
			{
				string viewName = productInfo.ViewName;

				NavigationParameters navigationParameters = new NavigationParameters();
				navigationParameters.Add("ExitView", new Action(OnExitView));
				navigationParameters.Add("Hardware ID", productInfo.HardwareId);
				_regionManager.RequestNavigate("ContentRegion", viewName, navigationParameters);				
			}
		}

		private void updateMenu(string navigatePath)
		{
			// Setup is never remembered, so OnExitView returns to the last non-Setup path.
			if (navigatePath != "Setup")
			{
				_lastNavigation = navigatePath;
			}
		}

		public MainWindowViewModel(IApplicationCommands applicationCommands, IEventAggregator ea, IRegionManager regionManager)
		{
			// Creating the named mutex with initial ownership is the single-instance check. If it
			// already existed, the running instance is signalled through the shared named event
			// its MainWindow waits on, and this launch shuts down before anything else is built.
			AppMutex = new Mutex(true, "ELeetX1", out bool isNewMutex);
			if (!isNewMutex)
			{
				AppProperties.IsAppRunAlready = true;
				EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\ELeetX1");
				waitHandle.Set();
				Application.Current.Shutdown();
				return;
			}					
			#region Initial models

			AppProperties.IsStartWithOS = Utility.IsStartWithOS;
			
			if (Properties.Settings.Default.LogEnable)
			{
				// DataPath may hold environment variables, so it is expanded and created if
				// absent. The file name is appended directly, with the setting's trailing
				// backslash as the separator, and CreateText overwrites the previous log.
				string path = Properties.Settings.Default.DataPath;
				path = Environment.ExpandEnvironmentVariables(path);
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}

				path = path + Properties.Settings.Default.LogFile;
				TextWriterTraceListener logTrace = new TextWriterTraceListener(File.CreateText(path));
				Debug.Listeners.Add(logTrace);
				// Each Debug message is written through at once, so the log survives an abrupt
				// exit.
				Debug.AutoFlush = true;
			}
			#endregion

			//	Navigation registry. Saving region manager.
			ApplicationCommands = applicationCommands;
			_regionManager = regionManager;
			JalnovexLogoCommand = new DelegateCommand(JalnovexLogo);
			NavigateCommand = new DelegateCommand<Object>(Navigate);

			#region Subscribe ea event
			_eventAggregator = ea;
			// The null-conditional calls let the model be built without an aggregator, in which
			// case no handlers are attached.
			_eventAggregator?.GetEvent<Initialized>()?.Subscribe(onELeetXInitialized);
			_eventAggregator?.GetEvent<StartMinimized_Changed>()?.Subscribe(onStartMinimizedChanged);
			_eventAggregator?.GetEvent<StartWithOS_Changed>()?.Subscribe(onStartWithOSChanged);
			#endregion
		}

		private void onELeetXInitialized(ProductInfo productInfo)
		{
			// A null product means no supported device. The message switches to the Ring0 text
			// when that library reports it is not open, then the app shuts down.
			if (productInfo == null)
			{
				var msgbox = new MyMessageBox();
				msgbox.Title = "JALNOVEX ELEET X1";
				msgbox.BtnOK.Content = "OK";
				msgbox.BtnCancel.Visibility = System.Windows.Visibility.Collapsed;
				msgbox.Message.Text = "Devices not support.";
				if (!MyNetLibrary.WinRing0.Ring0.IsOpen)
				{
					msgbox.Message.Text = "Ring0 is not open.";
				}
				msgbox.ShowDialog();
				Application.Current.Shutdown();
				return;
			}

			ProductInfos.Add(productInfo);
			Navigate(productInfo);
		}

		private void onStartMinimizedChanged(Boolean isStartMinimize)
		{
			// Saved immediately so the next launch's Window_Loaded sees it.
			Properties.Settings.Default.IsStartMinimized = isStartMinimize;
			Properties.Settings.Default.Save();
			AppProperties.IsStartMinimized = isStartMinimize;
		}

		private void onStartWithOSChanged(Boolean isStartWithOS)
		{
			// Writes or removes the Run registry value before mirroring the state.
			Utility.IsStartWithOS = isStartWithOS;
			AppProperties.IsStartWithOS= isStartWithOS;
		}

		/// <summary>
		/// Invoked by the navigated view through the ExitView navigation parameter.
		/// </summary>
		private void OnExitView()
		{
			_navigationPath = _lastNavigation;
		}
	}
}
