namespace lanbenia.pnds.service.files;

/// <summary>
/// Provides access to system templates stored in the Azure cloud.
/// Each template is a set of cloud parameters (initialRequests) that
/// are applied to a device when it is connected.
/// </summary>
public interface ISystemTemplatesCloudService
{
    /// <summary>
    /// Returns system templates from the cloud that match the given version.
    /// Templates with a version "1.0.0" are always included regardless of the requested version.
    /// </summary>
    /// <param name="version">Semantic version in "MAJOR.MINOR.PATCH" format.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<List<SystemTemplateCloudEntry>> GetSystemTemplatesAsync(string version, CancellationToken ct = default);
}

/// <summary>
/// One system template entry as returned by the cloud service.
/// A describing template carries a non-<c>null</c> <see cref="Product"/> and
/// is reachable through the per-device lookup; generic templates leave
/// <see cref="Product"/> as <c>null</c> and are reachable only through the
/// monitor service.
/// </summary>
public sealed record SystemTemplateCloudEntry(
    string Identifier,
    string Name,
    string Product,
    List<SystemTemplateCloudItem> Items,
    string Description = null,
    SystemTemplateExportDocument Template = null);

/// <summary>
/// One initial request item inside a system template.
/// </summary>
public sealed record SystemTemplateCloudItem(
    string Index,
    string Subindex,
    string Param);
