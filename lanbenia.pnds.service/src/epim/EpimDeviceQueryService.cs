using lanbenia.pnds.model.epim;
using lanbenia.techbase.data;

namespace lanbenia.pnds.service.epim;

/// <summary>
/// Looks up devices and motors in the EPIM product data for the guided start-up: variants through
/// <see cref="IDataStoreService"/> (the datastore's GraphQL endpoint), their classification from the
/// variant attributes named after <see cref="DeviceClassificationAttributes"/>' properties, and their
/// image through <see cref="IEpimAssetService"/>.
/// </summary>
public class EpimDeviceQueryService
{
    private const string Language = "en";
    private const string BusTypeAttribute = nameof(DeviceClassificationAttributes.BusType);
    private const string ProductTypeAttribute = nameof(DeviceClassificationAttributes.ProductType);
    private const string MotorTypeAttribute = nameof(DeviceClassificationAttributes.MotorType);

    private readonly IDataStoreService _dataStoreService;
    private readonly IEpimAssetService _epimAssetService;

    public EpimDeviceQueryService(IDataStoreService dataStoreService, IEpimAssetService epimAssetService)
    {
        _dataStoreService = dataStoreService;
        _epimAssetService = epimAssetService;
    }

    /// <summary>
    /// The variants whose name or product number is the search text.
    /// </summary>
    public async Task<List<VariantEntity>> SearchProductVariantsAsync(string searchText, CancellationToken ct = default)
    {
        var text = searchText?.Trim();
        if (string.IsNullOrEmpty(text))
        {
            return [];
        }

        var filter = new Filter
        {
            Or = [new Filter { Field = "name", Eq = text }, new Filter { Field = "productNr", Eq = text }]
        };
        return await _dataStoreService.GetVariantsAsync(Language, filter, ct);
    }

    /// <summary>
    /// The classification of each variant that has one, by the variant's unique id.
    /// </summary>
    public async Task<Dictionary<string, DeviceClassificationAttributes>> GetDeviceClassificationsAsync(
        List<VariantEntity> variants, CancellationToken ct = default)
    {
        var ids = variants.Select(v => v.UniqueId).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
        var result = new Dictionary<string, DeviceClassificationAttributes>();
        if (ids.Count == 0)
        {
            return result;
        }

        var filter = new Filter { Or = ids.Select(id => new Filter { Field = "parentUniqueId", Eq = id }).ToList() };
        var attributes = await _dataStoreService.GetAttributesAsync(Language, filter, ct);
        foreach (var attribute in attributes.Where(a => a.ParentUniqueId != null))
        {
            var value = attribute.Values?.Select(v => v.ValueString).FirstOrDefault(v => !string.IsNullOrEmpty(v));
            if (value == null)
            {
                continue;
            }

            if (!result.TryGetValue(attribute.ParentUniqueId, out var classification))
            {
                classification = new DeviceClassificationAttributes();
            }

            switch (attribute.Name)
            {
                case BusTypeAttribute:
                    classification.BusType = value;
                    break;
                case ProductTypeAttribute:
                    classification.ProductType = value;
                    break;
                case MotorTypeAttribute:
                    classification.MotorType = value;
                    break;
                default:
                    continue;
            }

            result[attribute.ParentUniqueId] = classification;
        }

        return result;
    }

    /// <summary>
    /// The classification of the device variant with this name; the defaults when there is none.
    /// </summary>
    public async Task<DeviceClassificationAttributes> GetDeviceClassificationAsync(string deviceName, CancellationToken ct = default)
    {
        var variant = await FindVariantAsync(deviceName, ct);
        if (variant?.UniqueId == null)
        {
            return new DeviceClassificationAttributes();
        }

        var classifications = await GetDeviceClassificationsAsync([variant], ct);
        return classifications.TryGetValue(variant.UniqueId, out var classification)
            ? classification
            : new DeviceClassificationAttributes();
    }

    /// <summary>
    /// The image of the device variant with this name, by its product number; null when there is none.
    /// </summary>
    public async Task<byte[]> GetDeviceImageAsync(string deviceName, CancellationToken ct = default)
    {
        var variant = await FindVariantAsync(deviceName, ct);
        return string.IsNullOrEmpty(variant?.ProductNr)
            ? null
            : await _epimAssetService.GetVariantImageAsync(variant.ProductNr, Language, ct);
    }

    private async Task<VariantEntity> FindVariantAsync(string deviceName, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(deviceName))
        {
            return null;
        }

        var filter = new Filter { Field = "name", Eq = deviceName.Trim() };
        return (await _dataStoreService.GetVariantsAsync(Language, filter, ct)).FirstOrDefault();
    }
}
