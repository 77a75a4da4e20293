// Stand-in for Splat.Microsoft.Extensions.DependencyInjection: Splat keeps its own registrations,
// and once the provider is built, every service of the collection is resolvable through Splat too.
using Microsoft.Extensions.DependencyInjection;

namespace Splat.Microsoft.Extensions.DependencyInjection;

public static class ServiceCollectionExtensions
{
    private static IServiceCollection? collection;

    /// <summary>Remembers the collection whose services Splat will answer for.</summary>
    public static void UseMicrosoftDependencyResolver(this IServiceCollection services) => collection = services;

    /// <summary>Registers each remembered service in Splat, resolved from the built provider.</summary>
    public static void UseMicrosoftDependencyResolver(this IServiceProvider provider)
    {
        foreach (var serviceType in (collection ?? Enumerable.Empty<ServiceDescriptor>()).Select(d => d.ServiceType).Where(t => !t.IsGenericTypeDefinition).Distinct())
        {
            if (!Locator.CurrentMutable.HasRegistration(serviceType))
                Locator.CurrentMutable.Register(() => provider.GetService(serviceType), serviceType);
        }
    }
}
