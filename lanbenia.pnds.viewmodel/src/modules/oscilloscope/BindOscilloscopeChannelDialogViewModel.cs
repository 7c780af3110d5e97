using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope;

/// <summary>
/// Lets the user choose the channel another one is bound to: the oscilloscope's other channels
/// that are not bound themselves.
/// </summary>
public class BindOscilloscopeChannelDialogViewModel : ObservableObject
{
    private OscilloscopeChannelDataEntry? _selectedChannel;

    public BindOscilloscopeChannelDialogViewModel(OscilloscopeChannelDataEntry oscilloscopeChannel)
    {
        Channels = oscilloscopeChannel.Oscilloscope?.AllChannels
            .Where(c => !c.ID.Equals(oscilloscopeChannel.ID) && c.BindedToChannelID == Guid.Empty)
            .ToList() ?? [];
        _selectedChannel = Channels.FirstOrDefault();
    }

    public IReadOnlyList<OscilloscopeChannelDataEntry> Channels { get; }

    public OscilloscopeChannelDataEntry? SelectedChannel
    {
        get => _selectedChannel;
        set => SetProperty(ref _selectedChannel, value);
    }

    /// <summary>
    /// Shows the dialog; gives the chosen channel, or null when the dialog is cancelled.
    /// </summary>
    public static OscilloscopeChannelDataEntry? Execute(OscilloscopeChannelDataEntry oscilloscopeChannel)
    {
        BindOscilloscopeChannelDialogViewModel viewModel = new(oscilloscopeChannel);
        IDialogService dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
        return dialogService.ShowDialog(viewModel) == true ? viewModel.SelectedChannel : null;
    }
}
