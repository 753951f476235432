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
        IContainerRegistry RegisterSingleton(Type from, Type to);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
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
        private readonly IUnityContainer container;

        public UnityContainerExtension(IUnityContainer container)
        {
            this.container = container;
            container.RegisterInstance(typeof(IContainerExtension), null, this, new ContainerControlledLifetimeManager());
        }

        public object Resolve(Type type) => container.Resolve(type, null);

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            container.RegisterType(from, to, null, new ContainerControlledLifetimeManager());
            return this;
        }
    }
}
