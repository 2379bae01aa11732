// Stand-in for Prism (not served by the package registry here): the container members this program
// calls, handed on to the Unity container package.
using System;
using System.Collections.Generic;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        T Resolve<T>();
        Type GetNavigationType(string name);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterInstance<T>(T instance);
        IContainerRegistry RegisterForNavigation<TView>(string name);
    }

    public class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        private readonly Dictionary<string, Type> _navigation = new Dictionary<string, Type>();

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
            container.RegisterInstance<IContainerProvider>(this);
            container.RegisterInstance<IContainerRegistry>(this);
        }

        public IUnityContainer Instance { get; }

        public object Resolve(Type type) => Instance.Resolve(type);
        public T Resolve<T>() => Instance.Resolve<T>();

        public Type GetNavigationType(string name)
        {
            if (!_navigation.TryGetValue(name, out Type type))
                throw new InvalidOperationException("No view is registered for navigation as " + name + ".");
            return type;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            Instance.RegisterInstance(instance);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>(string name)
        {
            // The view is only recorded under its name here, while Prism also registers it with
            // the container under that name; a null name throws here, where Prism falls back to
            // the type's name.
            _navigation[name] = typeof(TView);
            return this;
        }
    }
}
