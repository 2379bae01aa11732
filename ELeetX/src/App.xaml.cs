/*
 * Boots the Prism/Unity application. The main window is resolved as the shell, the command set is
 * registered as a container singleton, and modules are discovered in a Library folder. Dispatcher
 * exceptions are marked handled and published as a settings-deletion event.
 */
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Windows;
using IxdaBex.Views;
using IxdaBex.Core;
using System.IO;
using Prism.Modularity;
using System.Reflection;

namespace IxdaBex
{

	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : PrismApplication
	{
		protected override Window CreateShell()
		{
			return Container.Resolve<MainWindow>();
		}

		protected override void RegisterTypes(IContainerRegistry containerRegistry)
		{
			containerRegistry.RegisterSingleton<IApplicationCommands, ApplicationCommands>();
		}

		protected override IModuleCatalog CreateModuleCatalog()
		{
			// The module path is relative, so the working directory is first pinned to the
			// executable's folder.
			Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			return new DirectoryModuleCatalog { ModulePath = @".\Library" };
		}

		private void PrismApplication_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			e.Handled = true;
			AppProperties.MainIEventAggregator?.GetEvent<Core.Events.DeleteSettingsFile>()?.Publish(e.Exception);
		}
	}
}
