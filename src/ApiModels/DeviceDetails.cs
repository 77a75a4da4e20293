/*
 * Device id, name and kind, with no JSON key overrides.
 */
using Models;

namespace ApiModels;

public class DeviceDetails
{
    public string DeviceId { get; set; }
    public string Name { get; set; }
    public DeviceKind DeviceType { get; set; }
}
