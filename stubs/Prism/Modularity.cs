// Stand-in for Prism (not served by the package registry here): modules and the application that
// starts them, as this program calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }
        IModuleCatalog AddModule(Type moduleType);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        protected readonly List<Type> Items = new List<Type>();

        public virtual IEnumerable<Type> Modules => Items;

        public IModuleCatalog AddModule(Type moduleType)
        {
            // A type added twice is kept once here without complaint, while Prism's catalog
            // rejects duplicate modules when it is validated.
            if (!Items.Contains(moduleType)) Items.Add(moduleType);
            return this;
        }
    }

    /// <summary>Finds the IModule classes of the assemblies in ModulePath.</summary>
    public class DirectoryModuleCatalog : ModuleCatalog
    {
        public string ModulePath { get; set; }

        public override IEnumerable<Type> Modules
        {
            get
            {
                string path = Path.GetFullPath(ModulePath.Replace('\\', Path.DirectorySeparatorChar));
                // A missing folder yields no modules here, whereas Prism's DirectoryModuleCatalog
                // throws for a directory that does not exist.
                if (Directory.Exists(path))
                {
                    foreach (string file in Directory.GetFiles(path, "*.dll"))
                    {
                        Assembly assembly;
                        try { assembly = Assembly.LoadFrom(file); }
                        catch (BadImageFormatException) { continue; }
                        foreach (Type type in ModuleTypes(assembly))
                            AddModule(type);
                    }
                }
                return Items;
            }
        }

        /// <summary>The IModule classes of the assembly; types that cannot load (WPF types under Mono) are passed over.</summary>
        static IEnumerable<Type> ModuleTypes(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t =>
            {
                try { return typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract; }
                catch (TypeLoadException) { return false; }
            });
        }
    }
}

namespace Prism.Unity
{
    /// <summary>Starts in Prism's order: types, module catalog, shell, modules, then shows the shell.</summary>
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected abstract Window CreateShell();
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();
        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) { }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var unity = new UnityContainer();
            var extension = new UnityContainerExtension(unity);
            Container = extension;
            unity.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            unity.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            ViewModelLocationProvider.Factory = type => unity.Resolve(type);
            RegisterTypes(extension);

            IModuleCatalog catalog = CreateModuleCatalog();
            ConfigureModuleCatalog(catalog);
            unity.Resolve<IRegionManager>();

            Window shell = CreateShell();
            MainWindow = shell;

            var modules = catalog.Modules.Select(t => (IModule)unity.Resolve(t)).ToList();
            // Every module registers its types before any module is initialized here; Prism calls
            // RegisterTypes and then OnInitialized for one module before it moves to the next.
            foreach (IModule module in modules) module.RegisterTypes(extension);
            foreach (IModule module in modules) module.OnInitialized(extension);

            shell?.Show();
        }
    }
}
