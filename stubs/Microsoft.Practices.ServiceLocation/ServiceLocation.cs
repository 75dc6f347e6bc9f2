// Stand-in for CommonServiceLocator 1.x (not served by NuGet here): the old namespace over the served CommonServiceLocator 2.0.5.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>The 1.x locator contract; its members are those of CommonServiceLocator 2.x.</summary>
    public interface IServiceLocator : CommonServiceLocator.IServiceLocator
    {
    }

    /// <summary>Base for locator adapters: CommonServiceLocator's base, typed as the 1.x contract.</summary>
    public abstract class ServiceLocatorImplBase : CommonServiceLocator.ServiceLocatorImplBase, IServiceLocator
    {
    }

    public delegate IServiceLocator ServiceLocatorProvider();

    /// <summary>The ambient locator; the provider is kept by CommonServiceLocator.ServiceLocator.</summary>
    public static class ServiceLocator
    {
        /// <summary>The locator the provider set by SetLocatorProvider returns.</summary>
        public static IServiceLocator Current => (IServiceLocator)CommonServiceLocator.ServiceLocator.Current;

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            if (newProvider == null) throw new ArgumentNullException(nameof(newProvider));
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => newProvider());
        }
    }
}
