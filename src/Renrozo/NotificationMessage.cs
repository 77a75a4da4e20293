/*
 * Carries one notification's text, severity, display time and optional click and close callbacks;
 * the duration and callbacks are fixed at construction.
 */
using Avalonia.Controls.Notifications;

namespace Renrozo;

public class NotificationMessage
{
    public string Title { get; set; }
    public string Message { get; set; }
    public string? Details { get; set; }
    public NotificationType Type { get; set; }
    public TimeSpan Duration { get; }
    public Action? OnClick { get; }
    public Action? OnClose { get; }

    public NotificationMessage(string title, string message, string? details = null, NotificationType type = NotificationType.Information, TimeSpan? duration = null, Action? onClick = null, Action? onClose = null)
    {
        this.Title = title;
        this.Message = message;
        this.Type = type;
        // An empty string is not stored, so Details stays null for both null and empty input.
        if (!string.IsNullOrEmpty(details))
        {
            this.Details = details;
        }
        // With no duration given, the notification lasts five seconds.
        this.Duration = duration ?? TimeSpan.FromSeconds(5);
        this.OnClick = onClick;
        this.OnClose = onClose;
    }
}
