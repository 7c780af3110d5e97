/*
 * A product variant identified by ProductName alone: equality, hashing and ordinal ordering ignore
 * code, generation and firmware.
 */
using System;

namespace lanbenia.pnds.service.files.objects;

public class BaseProductVariant : IComparable
{
    public string ProductName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    public string Generation { get; set; } = string.Empty;
    public string DefaultFirmware { get; set; } = string.Empty;

    public int CompareTo(object obj)
    {
        // A null or non-variant argument returns -1, so this variant ranks first.
        if (obj is not BaseProductVariant other)
        {
            return -1;
        }

        return string.Compare(ProductName, other.ProductName, StringComparison.Ordinal);
    }

    public override bool Equals(object obj) => obj is BaseProductVariant other && ProductName.Equals(other.ProductName);

    public override int GetHashCode() => ProductName.GetHashCode();
}
