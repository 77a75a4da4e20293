/*
 * Forwards app, notification, session and license events to the view through its own events, and
 * schedules a refresh that RefreshNow can trigger early. Subscribe runs in the constructor, and
 * Unsubscribe must be called to detach the handlers from the shared sources.
 */
using System;
using System.Threading.Tasks;
using Renrozo.Core;
using Renrozo.Services;

namespace Renrozo.ViewModels;

public class MainViewModel : ViewModelBase
{
    public event EventHandler Updated;

    public event EventHandler<string> MessageReceived;

    public event EventHandler SessionChanged;

    public event EventHandler LicenseChanged;

    public MainViewModel()
    {
        Subscribe();
        StartRefresh();
    }

    private async void StartRefresh()
    {
        await Scheduler.Schedule(10d, 180d, Refresh, a.xt.뙉똡());
    }

    /// <summary>
    /// Errors from RefreshAsync are swallowed, so a failed refresh raises nothing in this async
    /// void method.
    /// </summary>
    private async void Refresh()
    {
        try
        {
            await RefreshAsync();
        }
        catch
        {
        }
    }

    public async void RefreshNow()
    {
        await Scheduler.Trigger(a.xt.뙉똡());
    }

    /// <summary>
    /// Users and Licensing are hooked only if they are non-null at this moment, and a source
    /// assigned later stays unobserved.
    /// </summary>
    private void Subscribe()
    {
        AppEvents.Updated += OnUpdated;
        Notifications.MessageReceived += OnMessageReceived;
        if (Users != null)
        {
            Users.SessionChanged += OnSessionChanged;
        }
        if (Licensing != null)
        {
            Licensing.StatusChanged += OnLicenseChanged;
        }
    }

    /// <summary>
    /// Removing a handler that was never added is a no-op for C# events, so this is safe to call
    /// after a partial subscribe.
    /// </summary>
    public void Unsubscribe()
    {
        AppEvents.Updated -= OnUpdated;
        Notifications.MessageReceived -= OnMessageReceived;
        if (Users != null)
        {
            Users.SessionChanged -= OnSessionChanged;
        }
        if (Licensing != null)
        {
            Licensing.StatusChanged -= OnLicenseChanged;
        }
    }

    /// <summary>
    /// The main view is shown first, so listeners of LicenseChanged react after the switch.
    /// </summary>
    private void OnLicenseChanged(object sender, EventArgs args)
    {
        base.ShowView(ViewKind.Main);
        LicenseChanged?.Invoke(sender, args);
    }

    private void OnSessionChanged(object sender, EventArgs args)
    {
        SessionChanged?.Invoke(sender, args);
    }

    /// <summary>
    /// Polls once a second until a handler is attached, so a message that arrives before the view
    /// subscribes is held rather than dropped.
    /// </summary>
    private async void OnMessageReceived(object sender, string message)
    {
        while (MessageReceived == null || MessageReceived.GetInvocationList().Length < 1)
        {
            await Task.Delay(1000);
        }
        MessageReceived?.Invoke(sender, message);
    }

    private void OnUpdated(object sender, EventArgs args)
    {
        Updated?.Invoke(sender, args);
    }

    public void SetAutoStart(bool enabled)
    {
        Settings.SetAutoStart(enabled);
    }
}
