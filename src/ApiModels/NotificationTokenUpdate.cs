/*
 * Carries the previous and replacement notification tokens, and the constructor takes the old one
 * first.
 */
namespace ApiModels;

public class NotificationTokenUpdate(string oldNotificationToken, string notificationToken)
{
    public string NotificationToken { get; set; } = notificationToken;
    public string OldNotificationToken { get; set; } = oldNotificationToken;
}
