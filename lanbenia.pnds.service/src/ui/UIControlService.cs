using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;

namespace lanbenia.pnds.service.ui;

/// <summary>
/// The state of the user interface that views and the project share: user level, commissioning
/// mode, busy and fault flags, the adapter connection, a built NanoJ program, a clipboard change and the complex module
/// entry that is active on each system. Each change is raised through PropertyChanged.
/// </summary>
public class UIControlService : ObservableObject
{
    private UserRoles _currentUserLevel;
    private bool _isCommisioningMode;
    private bool _isBusy;
    private bool _adapterConnected;
    private bool _clipboardChanged;
    private bool _isSystemFault;
    private bool _haveCompiledNanoJProgram;

    public UserRoles CurrentUserLevel
    {
        get => _currentUserLevel;
        set => SetProperty(ref _currentUserLevel, value);
    }

    public bool IsCommisioningMode
    {
        get => _isCommisioningMode;
        set => SetProperty(ref _isCommisioningMode, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public bool AdapterConnected
    {
        get => _adapterConnected;
        set => SetProperty(ref _adapterConnected, value);
    }

    /// <summary>
    /// Set after something was copied, so that paste commands query their state again.
    /// </summary>
    public bool ClipboardChanged
    {
        get => _clipboardChanged;
        set
        {
            _clipboardChanged = value;
            OnPropertyChanged();
        }
    }

    public bool IsSystemFault
    {
        get => _isSystemFault;
        set => SetProperty(ref _isSystemFault, value);
    }

    /// <summary>
    /// Set once a NanoJ program is built and ready for upload.
    /// </summary>
    public bool HaveCompiledNanoJProgram
    {
        get => _haveCompiledNanoJProgram;
        set => SetProperty(ref _haveCompiledNanoJProgram, value);
    }

    /// <summary>
    /// At most one entry per system: the complex module entry (autosetup, moving test, ...) in use.
    /// </summary>
    public List<ModuleEntry> ActivatedModuleEntry { get; } = [];
}
