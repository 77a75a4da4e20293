namespace Renrozo.Common.Utils.Lib.API;

/// <summary>
/// The signed-in user as the pages read it: the credentials, whether they are remembered for the
/// next start, the session token and the user's id and profile.
/// </summary>
public class LoginRequest
{
    public string? Email { get; set; }
    public string? Password { get; set; }
    public bool StoreUser { get; set; }
    public string? UserId { get; set; }
    public string? Token { get; set; }
    public string? Profile { get; set; }
}
