/*
 * Logs a user in with the stored credentials, exposes the remember-login flag and checks the
 * license key against the machine id. From construction it also hands a licensing check to the
 * scheduler.
 */
using System;
using System.Threading.Tasks;
using Renrozo.Core;
using Renrozo.Services;

namespace Renrozo.ViewModels;

public class LoginViewModel : ViewModelBase
{
    public LoginViewModel()
    {
        StartHeartbeat();
    }

    private async void StartHeartbeat()
    {
        await Scheduler.Schedule(1d, 300d, Heartbeat, a.xt.뙉뙏());
    }

    /// <summary>
    /// Any exception from CheckAsync is caught and dropped here, because in an async void method it
    /// would otherwise escape to the synchronization context.
    /// </summary>
    private async void Heartbeat()
    {
        try
        {
            await Licensing.CheckAsync();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns true only when Users.Login accepts the stored user name, client id and password, and
    /// Connect runs only after that success.
    /// </summary>
    public bool Login()
    {
        SetBusy(true);
        if (Users.Login(Settings.GetUserName(), AppSettings.ClientId, Settings.GetPassword()))
        {
            Users.Connect();
            return true;
        }
        return false;
    }

    public bool RememberLogin
    {
        get
        {
            return Users.RememberLogin;
        }
        set
        {
            Users.RememberLogin = value;
        }
    }

    /// <summary>
    /// Settings must be an AppSettings, or the casts throw InvalidCastException.
    /// </summary>
    public async Task<bool> CheckLicenseAsync()
    {
        if (await Licensing.ValidateAsync(((AppSettings)Settings).GetLicenseKey(), ((AppSettings)Settings).GetMachineId()) != a.xt.똲똗())
        {
            return true;
        }
        return false;
    }
}
