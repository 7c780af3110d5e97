using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using System;
using System.Collections.Generic;
using System.Windows;

namespace lanbenia.pnds.view.modules.oscilloscope;

/// <summary>
/// Event data for pointer movement over the plot; MouseWorldPosition holds plot coordinates, not
/// screen pixels.
/// </summary>
public class MouseMovedEventArgs : EventArgs
{
    public bool MouseOver { get; set; }

    public Point MouseWorldPosition { get; set; }
}

public class TimeTicksChangedEventArgs : EventArgs
{
    /// <summary>
    /// Each tuple pairs a tick's x position in the plot with its time.
    /// </summary>
    public List<(double x, double time)> TimeTicks { get; set; }
}

public partial class OscilloscopeWindow : InjectedDialogWindow, IModelessDialog
{
    public OscilloscopeWindow()
    {
        InitializeComponent();
    }
}
