// Stand-in for Prism's container abstraction (Prism.Ioc, Prism.Unity) over the Unity container
// (the real package). Only the members the suite calls; written from their callers.
using System;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) => registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo));
    }

    /// <summary>The application's container, set once at start; views and regions make their parts through it.</summary>
    public static class ContainerLocator
    {
        public static IContainerExtension Container { get; private set; }

        public static void SetContainerExtension(IContainerExtension container) => Container = container;
    }
}

namespace Prism.Unity
{
    using Prism.Ioc;

    public class UnityContainerExtension : IContainerExtension
    {
        public IUnityContainer Instance { get; }

        public UnityContainerExtension() : this(new UnityContainer()) { }

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
            Instance.RegisterInstance(typeof(IContainerProvider), null, this, new ContainerControlledLifetimeManager());
            Instance.RegisterInstance(typeof(IContainerRegistry), null, this, new ContainerControlledLifetimeManager());
            Instance.RegisterInstance(typeof(IContainerExtension), null, this, new ContainerControlledLifetimeManager());
        }

        public object Resolve(Type type) => Instance.Resolve(type, null);

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, null, instance, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterType(from, to, null, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to, null, null);
            return this;
        }
    }
}
