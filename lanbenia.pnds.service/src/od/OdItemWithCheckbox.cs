/*
 * Presents one object dictionary address as a checkable, enable-able list item identified by index
 * and sub-index.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace lanbenia.pnds.service.od;

public class OdItemWithCheckbox : INotifyPropertyChanged
{
    private bool _checked;
    public ushort Index { get; private set; }
    public byte SubIndex { get; private set; }
    public string Description { get; private set; }

    private bool _enabled = true;

    public OdItemWithCheckbox(ObjectDictionaryItem item)
    {
        Index = item.Index;
        SubIndex = item.SubIndex;
        // Uses the item's own index and sub-index text.
        Description = $"{item.IndexStr}:{item.SubIndexStr} {item.SubEntryName}";
    }
    public OdItemWithCheckbox(ushort index, byte subIndex, string description)
    {
        Index = index;
        SubIndex = subIndex;
        // Formats the index as four and the sub-index as two uppercase hex digits; for example,
        // 4096, 1 and "Speed" give "1000:01 Speed".
        Description = $"{index.ToString("X4")}:{subIndex.ToString("X2")} {description}";
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool Checked
    {
        get => _checked;
        set
        {
            // Notifies only when the value actually changes.
            if (_checked != value)
            {
                _checked = value;
                // CallerMemberName supplies "Checked" here.
                OnPropertyChanged();
            }
        }
    }

    public bool Enabled
    {
        get => _enabled;
        set
        {
            if (_enabled != value)
            {
                _enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }
    }

    #region INotifyPropertyChanged implementation

    private void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Equality ignores Description, Checked and Enabled, so two items for the same index and
    /// sub-index are equal whatever their text; the hash uses the same two fields.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is OdItemWithCheckbox that)
        {
            if (Index == that.Index &&
                SubIndex == that.SubIndex)
            {
                return true;
            }
        }
        return false;
    }
    public override string ToString()
    {
        return Description ?? "";
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Index, SubIndex);
    }
    #endregion

}
