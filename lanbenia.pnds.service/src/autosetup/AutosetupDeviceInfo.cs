using System;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.autosetup;

/// <summary>
/// Identification of the controller an autosetup measurement was performed for.
/// </summary>
public sealed record AutosetupDeviceInfo(
    string DeviceName,
    string SerialNumber,
    string FirmwareBuildId,
    string NanolibDeviceId)
{
    public static AutosetupDeviceInfo Empty { get; } =
        new AutosetupDeviceInfo(string.Empty, string.Empty, string.Empty, string.Empty);

    /// <summary>
    /// Takes over the identification of a controller. A device that stops responding
    /// while the values are read must not abort the measurement itself.
    /// </summary>
    public static AutosetupDeviceInfo FromSystemDevice(ISystemDevice device)
    {
        if (device == null)
        {
            return Empty;
        }

        // Each value is read on its own, so one failing property leaves only that field empty.
        return new AutosetupDeviceInfo(
            ReadSafe(() => device.DeviceName),
            ReadSafe(() => device.SerialNumber),
            ReadSafe(() => device.FirmwareBuildId),
            ReadSafe(() => device.NanolibDeviceId));
    }

    private static string ReadSafe(Func<string> read)
    {
        try
        {
            // A null reading is stored as empty so the logger always receives a string.
            return read() ?? string.Empty;
        }
        catch (Exception)
        {
            // Any exception from the device is swallowed here; the measurement continues with an
            // empty field.
            return string.Empty;
        }
    }
}
