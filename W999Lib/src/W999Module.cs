/*
 * The W999 module that ELeetX loads from its Library folder: it registers the board's pages for
 * navigation and starts the hardware controller, whose Initialized event makes the shell show
 * "W999Main".
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using W999Lib.Models;
using W999Lib.Views;
using W999Lib.Views.Mains;

namespace W999Lib
{
    public class W999Module : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<Main>("W999Main");
            containerRegistry.RegisterForNavigation<OverClocking>("W999OverClocking");
            containerRegistry.RegisterForNavigation<Memory>("W999Memory");
            containerRegistry.RegisterForNavigation<Monitoring>("W999Monitoring");
            containerRegistry.RegisterForNavigation<SystemInfo>("W999SystemInfo");
            containerRegistry.RegisterForNavigation<LcmSetting>("W999LcmSetting");
        }

        public async void OnInitialized(IContainerProvider containerProvider)
        {
            await ELeetXCtrl.Instance.InitializeAsync(containerProvider.Resolve<IEventAggregator>());
        }
    }
}
