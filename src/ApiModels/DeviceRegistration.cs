/*
 * Name and notification token come in through the primary constructor and stay settable.
 */
namespace ApiModels;

public class DeviceRegistration(string name, string notificationToken)
{
    public string Name { get; set; } = name;
    public string NotificationToken { get; set; } = notificationToken;
}
