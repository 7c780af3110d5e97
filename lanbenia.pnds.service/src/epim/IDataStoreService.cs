using System.Collections.Generic;
using lanbenia.pnds.model.epim;
using lanbenia.techbase.data;
using Attribute = lanbenia.pnds.model.epim.Attribute;

namespace lanbenia.pnds.service.epim;

/// <summary>
/// Cloud datastore service for loading EPIM entities with optional filtering.
/// </summary>
public interface IDataStoreService
{
    /// <summary>
    /// Retrieves hierarchies, optionally filtered.
    /// </summary>
    /// <param name="lang">Language code (e.g. "en", "de").</param>
    /// <param name="filter">Optional filter. If null, all hierarchies are returned.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<List<Hierarchy>> GetHierarchiesAsync(string lang, Filter filter = null, CancellationToken ct = default);

    /// <summary>
    /// Retrieves products, optionally filtered.
    /// </summary>
    Task<List<Product>> GetProductsAsync(string lang, Filter filter = null, CancellationToken ct = default);

    /// <summary>
    /// Retrieves variants, optionally filtered.
    /// </summary>
    Task<List<VariantEntity>> GetVariantsAsync(string lang, Filter filter = null, CancellationToken ct = default);

    /// <summary>
    /// Retrieves attributes, optionally filtered.
    /// </summary>
    Task<List<Attribute>> GetAttributesAsync(string lang, Filter filter = null, CancellationToken ct = default);

    /// <summary>
    /// Retrieves unique attributes grouped by Name+Type, filtered to ProductFit==true and FirmwareFunctions==false.
    /// Deduplicates name/type pairs internally — one <see cref="Attribute"/> result per unique pair.
    /// </summary>
    Task<List<Attribute>> GetUniqueAttributesAsync(string lang, CancellationToken ct = default);
}
