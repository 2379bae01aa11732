using FirmwareUpdate.Views;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Windows;

namespace FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : Prism.Unity.PrismApplication
    {
        /// <summary>
        /// Resolving the shell through the container lets Prism's view-model locator build
        /// MainWindowViewModel with its IEventAggregator injected.
        /// </summary>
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
        /// WPF requires its UI to run on an STA thread.
        /// </summary>
        [STAThread]
        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            FirmwareUpdate.App app = new FirmwareUpdate.App();
            app.Run();
        }
    }
}
