/*
 * Observable state for one guided startup step: its label and whether it is the current step or
 * was skipped.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

public partial class GuidedStartupStepInfo : ObservableObject
{
    [ObservableProperty] [NotNull] private string _label = string.Empty;

    [ObservableProperty] private bool _isCurrent;

    [ObservableProperty] private bool _isSkipped;
}
