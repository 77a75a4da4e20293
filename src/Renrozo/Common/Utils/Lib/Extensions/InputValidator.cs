using System.Net.Mail;

namespace Renrozo.Common.Utils.Lib.Extensions;

/// <summary>
/// The checks the sign-in page makes before it calls the server.
/// </summary>
public static class InputValidator
{
    public static bool IsValidEmail(string email) =>
        MailAddress.TryCreate(email, out var address) && address.Address == email && address.Host.Contains('.');

    public static bool IsValidPassword(string password) => !string.IsNullOrWhiteSpace(password);
}
