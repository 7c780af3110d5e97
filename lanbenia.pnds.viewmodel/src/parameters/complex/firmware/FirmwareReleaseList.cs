using System.Text.RegularExpressions;
using lanbenia.pnds.service.files.objects;

namespace lanbenia.pnds.viewmodel.parameters.complex.firmware;

/// <summary>
/// The firmware releases available for download, newest first, with the "condensed" view that only
/// keeps the newest and the configured default release.
/// </summary>
public class FirmwareReleaseList
{
    private const string FirmwarePrefix = "FIR-";
    private const string VersionPrefix = "v";
    private const char VersionSeparator = '-';

    private readonly List<FirmwareItemViewModel> _allReleases;
    private readonly List<FirmwareItemViewModel> _condensedReleases;

    public FirmwareReleaseList(IEnumerable<AssetInformation> assets, string? defaultFirmware)
    {
        // Digit runs are padded to one width, so they compare as numbers: "1.10.0" sorts after
        // "1.9.0", so "newest" means the highest version.
        _allReleases = (assets ?? Enumerable.Empty<AssetInformation>())
            .Where(a => a != null)
            .OrderByDescending(a => Regex.Replace(a.Release ?? string.Empty, @"\d+", m => m.Value.PadLeft(10, '0')), StringComparer.OrdinalIgnoreCase)
            .Select(a => new FirmwareItemViewModel(a))
            .ToList();

        // At most one item is marked latest; an empty list marks none and leaves both lists empty.
        var latest = _allReleases.FirstOrDefault();
        if (latest != null)
            latest.IsLatest = true;

        // When the default is also the newest, one item carries both flags and the condensed list
        // holds a single entry.
        var defaultRelease = FindRelease(_allReleases, defaultFirmware);
        if (defaultRelease != null)
            defaultRelease.IsDefault = true;

        // Filtering the sorted list keeps the newest-first order in the condensed view.
        _condensedReleases = _allReleases.Where(r => r.IsLatest || r.IsDefault).ToList();
    }

    public IReadOnlyList<FirmwareItemViewModel> AllReleases => _allReleases;
    public IReadOnlyList<FirmwareItemViewModel> CondensedReleases => _condensedReleases;
    public bool HasHiddenReleases => _allReleases.Count > _condensedReleases.Count;

    /// <summary>
    /// Checks whether two firmware version strings identify the same release, accepting loose
    /// deviations: an abbreviated build tag is accepted when the shorter tag is a prefix of the
    /// longer one, e.g. "v1.7.3-25.03.01-prod" matches "v1.7.3-25.03.01" and
    /// "v1.7.3-25.03.01-prod_extra", and vice versa.
    /// </summary>
    public static bool IsSameRelease(string? version, string? otherVersion)
    {
        var a = NormalizeVersion(version);
        var b = NormalizeVersion(otherVersion);
        if (a.Length == 0 || b.Length == 0)
            return false;

        if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase))
            return true;

        // Limit 3 keeps everything after the second separator together, e.g.
        // "1.7.3-25.03.01-prod-x" gives suffix "prod-x".
        var partsA = a.Split(VersionSeparator, 3);
        var partsB = b.Split(VersionSeparator, 3);
        // Version and date parts must match exactly; a tag with no separator only matches through
        // the full comparison above.
        if (partsA.Length < 2 || partsB.Length < 2
            || !string.Equals(partsA[0], partsB[0], StringComparison.OrdinalIgnoreCase)
            || !string.Equals(partsA[1], partsB[1], StringComparison.OrdinalIgnoreCase))
            return false;

        var suffixA = partsA.Length > 2 ? partsA[2] : string.Empty;
        var suffixB = partsB.Length > 2 ? partsB[2] : string.Empty;
        // A missing build tag on either side matches any tag.
        if (suffixA.Length == 0 || suffixB.Length == 0)
            return true;

        return suffixA.StartsWith(suffixB, StringComparison.OrdinalIgnoreCase)
            || suffixB.StartsWith(suffixA, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Strips the "FIR-" and "v" markers, e.g. "FIR-v1.7.3-25.03.01-prod" -> "1.7.3-25.03.01-prod".</summary>
    public static string NormalizeVersion(string? version)
    {
        // Null, empty or blank input normalizes to an empty string, which never matches anything.
        if (string.IsNullOrWhiteSpace(version))
            return string.Empty;

        var result = version.Trim();
        if (result.StartsWith(FirmwarePrefix, StringComparison.OrdinalIgnoreCase))
            result = result[FirmwarePrefix.Length..];
        if (result.StartsWith(VersionPrefix, StringComparison.OrdinalIgnoreCase))
            result = result[VersionPrefix.Length..];

        return result.Trim();
    }

    /// <summary>Finds the release matching the configured default firmware, exact match first, then a loose one.</summary>
    private static FirmwareItemViewModel? FindRelease(IReadOnlyList<FirmwareItemViewModel> releases, string? version)
    {
        var normalized = NormalizeVersion(version);
        if (normalized.Length == 0)
            return null;

        // An exact match is preferred so that a loose prefix match on an earlier, newer release
        // cannot win over it.
        return releases.FirstOrDefault(r => string.Equals(NormalizeVersion(r.FirmwareVersion), normalized, StringComparison.OrdinalIgnoreCase))
            ?? releases.FirstOrDefault(r => IsSameRelease(r.FirmwareVersion, normalized));
    }
}
