using System.Net.NetworkInformation;
using Renrozo.Api;

namespace Renrozo.Common.Utils.Lib.API;

/// <summary>
/// What the controllers share: the backend client, the signed-in user and the network's state.
/// </summary>
public class BaseController
{
    public static event EventHandler<bool>? NetworkStatusChanged;

    static BaseController()
    {
        NetworkChange.NetworkAvailabilityChanged += (_, e) => NetworkStatusChanged?.Invoke(null, e.IsAvailable);
    }

    protected static RenrozoClient Client { get; } = new();

    public static LoginRequest CurrentLoginRequest { get; protected set; } = new();

    public bool NetworkIsAvailable() => NetworkInterface.GetIsNetworkAvailable();
}
