using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.model.files;
using lanbenia.techbase.filesystem;

namespace lanbenia.pnds.viewmodel.parameters.complex.firmware;

/// <summary>
/// ViewModel for a single firmware release.
/// </summary>
public class FirmwareItemViewModel
{
    /// <summary>
    /// Prefix of a full firmware version tag, put in front of the bare release version.
    /// </summary>
    public const string FirmwareVersionPrefix = "FIR-v";

    /// <summary>
    /// May be null; every member below then falls back to null, or to an empty string or the prefix
    /// alone.
    /// </summary>
    private readonly AssetInformation? _asset;

    public FirmwareItemViewModel(AssetInformation? asset)
    {
        _asset = asset;
    }

    /// <summary>Full firmware version tag, e.g. "FIR-v1.7.3-25.03.01-prod", used as unique key.</summary>
    public string FullFirmwareVersion => FirmwareVersionPrefix + _asset?.Release;

    /// <summary>True if this release is the newest one in the list.</summary>
    public bool IsLatest { get; set; }

    /// <summary>True if this release matches the configured default firmware.</summary>
    public bool IsDefault { get; set; }

    public string? FirmwareVersion => _asset?.Release;
    public byte[]? Firmware => _asset?.Firmware;
    public byte[]? Binary => _asset?.Binary;

    /// <summary>
    /// Returns an empty string when the asset or its dictionary is absent, so null only appears
    /// through the declared type.
    /// </summary>
    public string? ObjectDictionary => _asset?.ObjectDictionary is { } od
        ? XmlFunctions.SaveToString(od)
        : string.Empty;
}
