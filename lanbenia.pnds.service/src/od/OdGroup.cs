/*
 * Groups the elements of one object dictionary entry under its name and index, with deep cloning
 * and equality by name and index.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.techbase.utils;

namespace lanbenia.pnds.service.od;

public class OdGroup : OdItem, ICloneable
{
    private const string PrepaddedHexString = "0x{0}";
    public OdGroup(ObjectEntry group)
    {
        Entry = group;
        IsPrivate = group.IsPrivate;
        Name = group.Name;
        Index = group.Index;
        Elements = new ObservableCollection<OdElement>();
    }

    public ObjectEntry Entry { get; }
    public string Name { get; set; }
    public ushort Index { get; set; }

    public string IndexString =>
        string.Format(PrepaddedHexString, Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0'));


    public bool IsPrivate { get; set; }
    public ObservableCollection<OdElement> Elements { get; set; }

    public object Clone()
    {
        // Each element is cloned through OdElement.Clone, so the copy shares no element objects;
        // the group's own IsSelected, IsExpanded and IsVisible are not copied.
        var newOdGroup = new OdGroup(Entry)
        {
            Elements = new ObservableCollection<OdElement>()
        };

        foreach (OdElement element in Elements)
        {
            newOdGroup.Elements.Add(element.Clone() as OdElement);
        }

        return newOdGroup;
    }

    public override bool Equals(object? obj)
    {
        // If parameter is null, return false.
        if (obj == null || obj.GetType() != typeof(OdGroup))
        {
            return false;
        }

        // Return true if the fields match
        return ((OdGroup)obj).Name.Equals(this.Name) && ((OdGroup)obj).Index.Equals(this.Index);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Index);
    }
}
