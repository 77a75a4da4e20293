/*
 * Plain data holders for account, authentication and file exchanges with no logic of their own, so
 * every string, list and byte array property starts null and each DateTime starts at
 * DateTime.MinValue until a caller or deserializer sets it.
 */
using Renrozo.Common.Models.RenrozoApi;
using Renrozo.Common.Models.Db;

namespace Renrozo.Common.Models;

public class AccountStatus
{
    public TokenStatus TokenStatus { get; set; }
    public LicenseStatus LicenseStatus { get; set; }
}

public class RefreshTokenRequest
{
    public string? AuthenticationToken { get; set; }
    public string? RefreshToken { get; set; }
}

public class FileContentModel
{
    public byte[]? Content { get; set; }
}

public class AuthenticationTokenModel
{
    public string? Token { get; set; }
    public DateTime IssuedAt { get; set; }
    public DateTime ExpiresAt { get; set; }
}

public class RegistrationRequest
{
    public string? UserName { get; set; }
    public string? EmailAddress { get; set; }
    /// <summary>
    /// Nothing in this class checks that Password and PasswordConfirmation match.
    /// </summary>
    public string? Password { get; set; }
    public string? PasswordConfirmation { get; set; }
    public string? FullName { get; set; }
    public string? LastName { get; set; }
}

public class LoginRequest
{
    /// <summary>
    /// UserName and EmailAddress are both nullable, and the class does not require either one to be
    /// set.
    /// </summary>
    public string? UserName { get; set; }
    public string? EmailAddress { get; set; }
    public string? Password { get; set; }
}

public class FileListModel
{
    public List<string>? FileNames { get; set; }
}
