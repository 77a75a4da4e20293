using Microsoft.Extensions.DependencyInjection;

namespace Renrozo;

/// <summary>
/// Holds the service provider that App builds at start, for the classes that resolve services
/// outside dependency injection.
/// </summary>
public static class RpcHelper
{
    private static IServiceProvider? provider;

    public static void Initialize(IServiceProvider services) => provider = services;

    public static IServiceProvider? GetServiceProvider() => provider;

    /// <summary>Runs the work on a database context of its own scope.</summary>
    public static async Task<T> WithContextAsync<T>(Func<Common.Utils.DataAccess.DatabaseContext, Task<T>> work)
    {
        using var scope = provider!.CreateScope();
        await using var context = scope.ServiceProvider.GetRequiredService<Common.Utils.DataAccess.DatabaseContext>();
        return await work(context);
    }
}
