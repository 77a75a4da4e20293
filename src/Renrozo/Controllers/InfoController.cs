using Renrozo.Common.Utils.Lib.API;
using TELREZO.Managers;

namespace Renrozo.Controllers;

/// <summary>
/// The info page's work: the error log, with the program's version and the user's email, sent to
/// the backend.
/// </summary>
public class InfoController : BaseController
{
    public async Task<bool> SendLog(bool reserved)
    {
        var version = typeof(InfoController).Assembly.GetName().Version?.ToString();
        var log = await LoggingManager.GetJsonAsync(version, CurrentLoginRequest.Email, reserved);
        if (string.IsNullOrEmpty(log))
            return false;
        return await Client.SendLogAsync(log, CurrentLoginRequest.Token ?? string.Empty);
    }
}
