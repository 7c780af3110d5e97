namespace lanbenia.pnds.service.epim;

/// <summary>
/// Provides access to EPIM product asset images.
/// </summary>
public interface IEpimAssetService
{
    /// <summary>
    /// Downloads the product variant image PNG for the given product number.
    /// </summary>
    /// <param name="productNr">The product number, e.g. "665788-0015".</param>
    /// <param name="lang">Language code, default "en".</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>PNG image bytes.</returns>
    Task<byte[]> GetVariantImageAsync(string productNr, string lang = "en", CancellationToken ct = default);
}
