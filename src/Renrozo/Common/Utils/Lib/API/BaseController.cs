using System.Net.NetworkInformation;
using Renrozo.Api;

namespace Renrozo.Common.Utils.Lib.API;

/// <summary>
/// What the controllers share beyond the controller base: the backend client, the signed-in user
/// and the network's state.
/// </summary>
public class BaseController : global::Views.ControllerBase
{
    public static event EventHandler<bool>? NetworkStatusChanged;

    static BaseController()
    {
        NetworkChange.NetworkAvailabilityChanged += (_, e) => NetworkStatusChanged?.Invoke(null, e.IsAvailable);
    }

    protected static RenrozoClient Client => backendClient;

    public static LoginRequest CurrentLoginRequest { get; protected set; } = new();

    /// <summary>
    /// A network is there, or the backend is on this machine and needs none.
    /// </summary>
    public bool NetworkIsAvailable() => NetworkInterface.GetIsNetworkAvailable() || new Uri(Texts.PrimaryServer()).IsLoopback;
}
