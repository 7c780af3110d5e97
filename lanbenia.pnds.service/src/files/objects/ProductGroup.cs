/*
 * Groups releases with product variants; both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace lanbenia.pnds.service.files.objects;

public class ProductGroup
{
    public List<Release> Releases { get; set; } = new();
    public List<BaseProductVariant> Variants { get; set; } = new();
}
