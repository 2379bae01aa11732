/*
 * Starts a Prism application on the Unity container and shows MainWindow, resolved from that
 * container, as its shell; no extra types or modules are registered.
 */
using FirmwareUpdate.Views;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Windows;

namespace FirmwareUpdate
{
    /// <summary>
    /// The firmware update program: a Prism application whose shell is MainWindow.
    /// </summary>
    public class App : Prism.Unity.PrismApplication
    {
        protected override Window CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        /// <summary>
        /// WPF windows must be created on a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static void Main() {
            new App().Run();
        }
    }
}
