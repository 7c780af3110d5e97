/*
 * Range property; nullable MinRange and MaxRange keep an unset bound apart from 0, and nothing
 * here orders them.
 */
using System;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class ColorRangePropertyDataItem : PropertyKeyValuePairDataItem
{
    public int? MinRange { get; set; }

    public int? MaxRange { get; set; }

    public string EntryValue { get; set; }

    public string RangeDescription { get; set; }

    public string RangeColor { get; set; }

    public bool RangeIsBolded { get; set; }
}
