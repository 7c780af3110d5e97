/*
 * Holds product groups and finds a variant by trimmed, case-insensitive name across all groups,
 * skipping null groups, variant lists and variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.files.objects;

public class ProductStructure
{
    public List<ProductGroup> ProductGroups { get; set; } = new();

    public BaseProductVariant FindVariant(string productName)
    {
        if (string.IsNullOrWhiteSpace(productName))
        {
            return null;
        }

        var matches = ProductGroups
            .Where(group => group?.Variants != null)
            .SelectMany(group => group.Variants)
            .Where(variant => variant != null && string.Equals(variant.ProductName, productName.Trim(), StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Prefer a match with a default firmware: for matches [A without firmware, B with
        // firmware] B wins; with none set, the first match.
        return matches.FirstOrDefault(variant => !string.IsNullOrWhiteSpace(variant.DefaultFirmware))
            ?? matches.FirstOrDefault();
    }
}
