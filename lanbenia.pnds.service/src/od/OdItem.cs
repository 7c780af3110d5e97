/*
 * Base tree item with observable selection, expansion and visibility flags.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.service.od;

public class OdItem : ObservableRecipient, ICloneable
{
    private bool _isExpanded;
    private bool _isSelected;
    private bool _isVisible = true;

    public OdItem()
    {
        // Setting IsActive runs the toolkit's OnActivated, which by default registers the
        // recipient's message handlers.
        IsActive = true;
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Raises on every assignment, even when the value is unchanged.
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            _isExpanded = value;
            OnPropertyChanged(nameof(IsExpanded));
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public object Clone()
    {
        // Copies only the three flags. Derived types declare their own Clone, which runs only when
        // called through the derived type or through ICloneable.
        return new OdItem()
        {
            IsExpanded = IsExpanded,
            IsSelected = IsSelected,
            IsVisible = IsVisible,
        };
    }
}
