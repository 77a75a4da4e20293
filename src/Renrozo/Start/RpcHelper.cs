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
}
