/*
 * Loads the W999 module the way the shell would, from the built application's Library folder, and
 * checks that initializing it starts the board. The test registers its own event aggregator in a
 * Unity container, resolves the one module type found, calls OnInitialized and waits up to ten
 * seconds for Initialized.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IxdaBex.Core.Events;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Unity;
using W999Lib;
using Xunit;

namespace ELeetX.Tests
{
    [Collection("Board")]
    public class W999ModuleTests
    {
        [Fact]
        public async Task TheModuleFoundInItsFolderStartsTheBoard()
        {
            // ELeetX's build puts the module in its Library folder, where the shell's catalog looks.
            string library = Path.Combine(Path.GetDirectoryName(typeof(W999Module).Assembly.Location),
                "..", "..", "..", "..", "..", "ELeetX", "bin", "Debug", "net48", "Library");
            var catalog = new DirectoryModuleCatalog { ModulePath = library };
            // Assert.Single fails if the folder holds no module or more than one.
            Type moduleType = Assert.Single(catalog.Modules);
            var unity = new UnityContainer();
            var container = new UnityContainerExtension(unity);
            var ea = new EventAggregator();
            unity.RegisterInstance<IEventAggregator>(ea);
            var published = new TaskCompletionSource<ProductInfo>();
            ea.GetEvent<Initialized>().Subscribe(p => published.TrySetResult(p));

            // RegisterTypes names the WPF views, which Mono cannot load: the build checks it.
            var module = (IModule)unity.Resolve(moduleType);
            module.OnInitialized(container);

            // WhenAny returns the published task only if the event arrives before the ten-second
            // delay ends.
            Assert.Same(published.Task, await Task.WhenAny(published.Task, Task.Delay(10000)));
            Assert.Equal("W999Main", published.Task.Result.ViewName);
        }
    }
}
