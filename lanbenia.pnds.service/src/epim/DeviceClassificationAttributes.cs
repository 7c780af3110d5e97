/*
 * Device classification with bus and motor types defaulting to "UNKNOWN" and product type empty.
 */
namespace lanbenia.pnds.service.epim;

public class DeviceClassificationAttributes
{
    public string BusType { get; set; } = "UNKNOWN";
    public string ProductType { get; set; } = string.Empty;
    public string MotorType { get; set; } = "UNKNOWN";
}
