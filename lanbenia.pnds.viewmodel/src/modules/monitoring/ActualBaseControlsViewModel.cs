namespace lanbenia.pnds.viewmodel.modules.monitoring;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.modules.monitoring.interfaces;
using lanbenia.techbase.general;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using Resources = lanbenia.pnds.viewmodel.Properties.Resources;

/// <summary>
/// Represents a base ViewModel to handle all logic which controls the appearance of the <see cref="IActualComponentControl"/>.
/// </summary>
[SuppressMessage("csharpsquid", "S4487", Justification = "Fields are used via partial classes and are not associated properly")]
public partial class ActualBaseControlsViewModel : UCBaseSimpleViewModel, IActualValuesControlViewModel
{
    /// <summary>
    /// The clipboard service is resolved once per instance from the application container, so every
    /// control shares whatever instance the container hands out.
    /// </summary>
    private readonly IClipboardService _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();

    private bool isEditable;
    private bool isControlVisible = true;

    /// <summary> Initializes a new instance of the <see cref="ActualBaseControlsViewModel"/> class. </summary>
    /// <param name="moduleEntry">The data entry.</param>
    public ActualBaseControlsViewModel(ModuleEntry moduleEntry)
        : base(moduleEntry)
    {
        this.ModelessDialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IModelessDialogService>();
        this.UIControlService = IocHandler.Instance.ServiceProvider.GetRequiredService<UIControlService>();

        // These three subscriptions are undone in Detach in reverse order; a handler added here
        // without a matching removal keeps this view model alive through the long-lived services.
        this.UserLevelService.PropertyChanged += this.OnUserLevelPropertyChanged;
        this.UIControlService.PropertyChanged += this.SetEnableDisableControlsState;
        this.ProjectService.PropertyChanged += this.OnProjectServiceProjectPropertyChanged;

        this.RegisterPropertiesDialog();

        // Refresh Project properties even if the event "ProjectService_CurrentProjectChanged" is not handled instantly.
        this.RefreshProjectProperties();

        // The editable flag is copied from the entry only at construction; later changes to
        // ModuleEntry.IsEditable are not pushed into IsEditable by this class.
        this.IsEditable = this.ModuleEntry.IsEditable;

        // ODFormat is optional on the entry, and parsing runs only when one is stored, so a
        // control without a format keeps its default display.
        if (this.ModuleEntry.ODFormat != null)
        {
            this.ParseODFormat(this.ModuleEntry.ODFormat);
        }

        // IsEnabled has no setter and is derived from the data entry, so it is announced once here
        // after the entry has been examined.
        this.OnPropertyChanged("IsEnabled");
    }

    /// <summary>
    /// Observable property to check to see if the mouse is currently hovering over the control
    /// </summary>
    [ObservableProperty]
    private bool _isMouseOver;

    /// <summary>
    /// Observable property to check to see if the control unit context menu should be displayed
    /// </summary>
    [ObservableProperty]
    private bool _isContextMenuVisible = true;

    /// <summary>
    /// Relay command to fetch help for the related control from the Help service
    /// </summary>
    [RelayCommand]
    private void ShowHelp()
    {
        // The help topic is sent first and the help tab is selected second, so the tab opens on
        // the requested topic rather than the previous one.
        WeakReferenceMessenger.Default.Send(new NotificationMessage<string>(this.ModuleEntry.HelpTopicIndex, "ShowHelpByIndex"));
        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabHelpIsSelected"));
    }

    /// <summary>Release all resources.  </summary>
    public override void Detach()
    {
        this.ProjectService.PropertyChanged -= this.OnProjectServiceProjectPropertyChanged;
        this.UIControlService.PropertyChanged -= this.SetEnableDisableControlsState;
        this.UserLevelService.PropertyChanged -= this.OnUserLevelPropertyChanged;

        // Any modeless dialog registered for this view model and its module entry is closed before
        // the base class releases the rest, so no dialog stays bound to a detached model.
        this.ModelessDialogService.CloseModelessDialogs(this, this.DataObject);

        base.Detach();
    }

    /// <summary>Gets the data object to which the there is a register for a modeless dialog.</summary>
    public override object DataObject
    {
        get { return this.ModuleEntry; }
    }

    /// <summary>
    /// Gets the caption of the property dialog.
    /// </summary>
    public override string WindowCaption
    {
        get { return this.DataEntry.Name; }
    }

    /// <summary>
    /// Gets a value indicating whether the device is connected.
    /// </summary>
    public bool IsSystemConnected
    {
        get
        {
            return this.ProjectService.IsCurrentSystemConnected;
        }
    }

    /// <summary>
    /// Gets or sets the ModelessDialogService.
    /// </summary>
    public override IModelessDialogService ModelessDialogService { get; set; }

    /// <summary>Gets a value indicating whether this instance is enabled. If the value is false, the ActualValueControl is not displayed.</summary>
    /// <value>true, if this instance is enabled; otherwise, false.</value>
    public override bool IsEnabled
    {
        get
        {
            // Only object dictionary elements that are editable and readable or read-write count
            // as enabled; any other entry type, or write-only access, hides the control.
            return this.DataEntry is IObjectDictionaryElement ode && ode.IsEditable && (ode.Access is ObjectAccess.ReadWrite or ObjectAccess.ReadOnly);
        }
    }

    /// <summary> Gets the name of the Entry. Is used to initialize a modeless dialog.
    /// If the value is null then no modeless dialog is initialized. </summary>
    public override string EntryName
    {
        get
        {
            // Entries that are not object dictionary elements yield an empty name, which keeps
            // them out of the modeless dialog registration.
            if (this.DataEntry is not IObjectDictionaryElement ode)
            {
                return string.Empty;
            }

            // Produces a label such as "Speed (0x2000 / 0x01)" from the name, index and subindex.
            return $"{ode.Name} ({ode.IndexAsHex} / {ode.SubindexAsHex})";
        }
    }

    /// <summary>Gets the description. Is used in the dialog of the UserControl.</summary>
    public override string Description
    {
        get
        {
            // The description is looked up by the text of the Description enum value, so the
            // stored key must match that text exactly.
            PnDKeyValuePair? pair = this.ModuleEntry.Properties.FirstOrDefault(i => i.Key == EnumHelper.GetDescription(PropertiesType.Description));

            // A missing entry or an empty value both fall back to the data entry name, so the
            // dialog never shows a blank description.
            if (string.IsNullOrEmpty(pair?.Value))
            {
                return this.ModuleEntry.DataEntry.Name;
            }

            return pair.Value;
        }
    }

    /// <summary>Gets the properties.</summary>
    public override ObservableCollection<PnDKeyValuePair> Properties
    {
        get
        {
            return this.ModuleEntry.Properties;
        }

        set
        {
            // Order is meaningless in this List.
            this.OnPropertyChanged(nameof(value));
        }
    }

    /// <summary>Gets or sets a value indicating whether this instance is editable.</summary>
    public override bool IsEditable
    {
        get
        {
            return this.isEditable;
        }

        set
        {
            this.isEditable = value;
            this.OnPropertyChanged(nameof(this.IsEditable));
        }
    }

    /// <summary> Gets or sets a value indicating whether the Control is visible</summary>
    public override bool IsControlVisible
    {
        get
        {
            return this.isControlVisible;
        }

        set
        {
            this.isControlVisible = value;
            this.OnPropertyChanged("IsControlVisible");
        }
    }

    /// <summary>Gets the tool tip text.</summary>
    public virtual string ToolTipText
    {
        get
        {
            string toolTipText = string.Empty;
            if (this.DataEntry is IObjectDictionaryElement ode)
            {
                toolTipText = $"{ode.Name} ({ode.IndexAsHex} / {ode.SubindexAsHex})";
            }

            return toolTipText;
        }
    }

    /// <summary>Gets the click event of the UserControl.</summary>
    public RelayCommand UserControlClick
    {
        get
        {
            // Each read builds a new command object, so bindings that read the property more than
            // once do not share an instance.
            return new RelayCommand(this.OnUserControlClick);
        }
    }

    /// <summary>Gets the command to show the properties.</summary>
    public RelayCommand ControlPropertiesCommand
    {
        get
        {
            return new RelayCommand(this.OnControlPropertiesCommand);
        }
    }

    /// <summary>Gets the command to show the properties.</summary>
    public RelayCommand<object> CurrentCellChanged
    {
        get
        {
            return new RelayCommand<object>(this.OnCurrentCellChanged);
        }
    }

    /// <summary>Gets the command.</summary>
    public RelayCommand<object> ComboBoxSelectionChanged
    {
        get
        {
            return new RelayCommand<object>(this.OnComboBoxSelectionChanged);
        }
    }

    /// <summary>Gets the command.</summary>
    public RelayCommand<object> CheckCommand
    {
        get
        {
            return new RelayCommand<object>(this.OnCheckCommand);
        }
    }

    /// <summary>Gets the copy actual value control command.</summary>
    public RelayCommand CopyControlCommand
    {
        get
        {
            return new RelayCommand(this.OnCopyControlCommand);
        }
    }

    /// <summary>Gets the copy actual value parameter command.</summary>
    public RelayCommand CopyParameterCommand
    {
        get
        {
            return new RelayCommand(this.OnCopyParameterCommand);
        }
    }

    /// <summary>Gets the remove actual value parameter command.</summary>
    public RelayCommand RemoveControlCommand
    {
        get
        {
            return new RelayCommand(this.OnRemoveControlCommand);
        }
    }

    /// <summary> Gets the UI control service.</summary>
    private UIControlService UIControlService { get; set; }

    /// <summary>Opens the properties dialog.</summary>
    /// <param name="createDialog">If it's true a new dialog will be created. Otherwise an existing will be used.</param>
    public virtual void OpenPropertiesDialog(bool createDialog = true)
    {
        this.ModelessDialogService.Show(this, createDialog, true, true);
    }

    /// <summary>Is used from the user control via binding to determine if the usser shuold be able to place controls on the user control and move there position.
    /// States are -1 means undefined, 0 = init, 2 = fieldbus active, 3 = fieldbus inactive </summary>
    public virtual void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
    {
        // The state is read before the context menu is refreshed, and stays null when there is no
        // module entry or system.
        var currentState = this.ModuleEntry?.GetPnDSystem()?.State;

        this.UpdateContextMenuVisibility();

        if (this.ModuleEntry != null)
        {
            // Editing is allowed only in the init state or the undefined state -1; fieldbus
            // active, fieldbus inactive and a null state all lock the controls.
            this.ModuleEntry.IsEditable = currentState is SystemState.Undefined or (SystemState)(-1);
        }
    }

    /// <summary>Called when [combo box selection changed].</summary>
    /// <param name="sender">The sender.</param>
    private void OnComboBoxSelectionChanged(object sender)
    {
        if (sender is PnDKeyValuePair pair)
        {
            // Only a format pair (ODFormat, or OD_Format as the properties list keys it) is parsed
            // as a format, and only a pair keyed as ODFormat is stored back on the module entry.
            if (pair.Key == EnumHelper.GetDescription(PropertiesType.ODFormat) || pair.Key == EnumHelper.GetDescription(PropertiesType.OD_Format))
            {
                this.ParseODFormat(pair.Value);
            }

            if (pair.Key == EnumHelper.GetDescription(PropertiesType.ODFormat))
            {
                this.ModuleEntry.ODFormat = pair.Value;
            }

            // The selection change is routed on as a cell change so that the shared change
            // handling also runs for combo boxes.
            this.OnCurrentCellChanged(sender);
        }
    }

    /// <summary>Called when [check command].</summary>
    /// <param name="sender">The sender.</param>
    private void OnCheckCommand(object sender)
    {
        if (sender is PnDKeyValuePair pair)
        {
            if (EnumHelper.GetDescription(PropertiesType.AutoRefresh) == pair.Key)
            {
                // The comparison ignores case, so "true" and "True" are treated as equal and raise
                // no update.
                if (!string.Equals(this.ModuleEntry.AutoRefresh.ToString().ToUpper(CultureInfo.InvariantCulture), pair.Value.ToUpper(CultureInfo.InvariantCulture), StringComparison.Ordinal))
                {
                    // Only the exact text "True" turns auto refresh on; any other value, "true"
                    // included, turns it off.
                    this.ModuleEntry.AutoRefresh = pair.Value == "True";

                    // First throws if the properties hold no AutoRefresh pair, so that pair must
                    // be present whenever this check box is shown.
                    var pairToUpdate = this.ModuleEntry.Properties.First(el => el.Key == EnumHelper.GetDescription(PropertiesType.AutoRefresh));
                    pairToUpdate.Value = pair.Value;

                    // The list refresh is announced only after both the flag and the stored
                    // property value agree.
                    WeakReferenceMessenger.Default.Send(new NotificationMessage("RefreshActualValuesListMessage"));
                }
            }
        }
    }

    /// <summary>Raises the User Control click event.</summary>
    private void OnUserControlClick()
    {
        // The property flag is recomputed on every click so that it follows the currently loaded
        // device dictionary.
        this.IsPropertyEnabled = this.GetODTypeEnabledStatus(this.DataEntry);

        // Passing false reuses an open dialog instead of creating another one for the same
        // control.
        this.ModelessDialogService.Show(this, false, true, true);
        WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, false));
    }

    /// <summary>Called when [control properties command].</summary>
    private void OnControlPropertiesCommand()
    {
        this.IsPropertyEnabled = this.GetODTypeEnabledStatus(this.DataEntry);
        WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));
    }

    /// <summary>
    /// Called when [user level service property changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnUserLevelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(this.UserLevelService.CurrentUserRole))
        {
            this.UpdateContextMenuVisibility();
            this.CheckLevelState();
        }
    }

    /// <summary>
    /// Called when [project service project property changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnProjectServiceProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(this.ProjectService.IsCurrentSystemConnected))
        {
            this.OnPropertyChanged(nameof(this.IsSystemConnected));
        }
    }

    /// <summary>Called when [copy actual value control command].</summary>
    private void OnCopyControlCommand()
    {
        this._clipboard.CopyModuleEntry(this.ModuleEntry);
        // Setting this flag tells listeners on the UI control service that the clipboard now holds
        // a module entry.
        this.UIControlService.ClipboardChanged = true;
    }

    /// <summary> Occurs when [copy parameter].</summary>
    public event EventHandler CopyParameter;

    /// <summary>Called when [copy actual value parameter command].</summary>
    private void OnCopyParameterCommand()
    {
        // The copy message is sent only when someone has subscribed to CopyParameter, so an
        // unowned control copies nothing.
        if (this.CopyParameter != null)
        {
            this.CopyParameter?.Invoke(this, new EventArgs());
            WeakReferenceMessenger.Default.Send(new NotificationMessage("CopyMonitoringControlMessage"));
        }
    }

    /// <summary> Occurs when [remove control].</summary>
    public event EventHandler RemoveControl;

    /// <summary>Called when [remove actual value parameter command].</summary>
    private void OnRemoveControlCommand()
    {
        if (this.RemoveControl != null)
        {
            this.RemoveControl?.Invoke(this, new EventArgs());
        }
    }

    /// <summary>
    /// Gets the type of the od.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns> Is enabled. </returns>
    private bool GetODTypeEnabledStatus(DataEntryBase? entry)
    {
        bool isEnabled = false;

        try
        {
            if (entry is IObjectDictionaryElement ode)
            {
                // The object counts as found only when the current device dictionary holds this
                // index and subindex; an out of range index or a missing system is treated as not
                // found.
                isEnabled = this.ProjectService.CurrentSystem!.SystemDevice.DeviceDictionary.GetObject(ode.Index, ode.SubIndex) is not null;
            }
        }
        catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is NullReferenceException)
        {
            isEnabled = false;
        }

        // The result is inverted, so a property is enabled only when the object is absent from the
        // device dictionary.
        return !isEnabled;
    }

    /// <summary>
    /// Event handler. Called by ModuleEntry for property changed events.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Property changed event information.</param>
    protected override void OnDataEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnDataEntryPropertyChanged(sender, e);
    }

    /// <summary> Register for modeless dialog in the ModelessDialogService. </summary>
    protected void RegisterPropertiesDialog()
    {
    }

    #region MouseEvents

    /// <summary>
    /// Updates the IsMouseOver bool and the ContextMenuVisibilty bool
    /// </summary>
    [RelayCommand]
    private void MouseEnter()
    {
        this.IsMouseOver = true;
        this.UpdateContextMenuVisibility();
    }

    /// <summary>
    /// Updates the IsMouseOver bool and the ContextMenuVisibilty bool
    /// </summary>
    [RelayCommand]
    private void MouseLeave()
    {
        this.IsMouseOver = false;
        this.UpdateContextMenuVisibility();
    }

    /// <summary>
    /// Determines if the <see cref="ContextMenu" /> control is visible or not for the <see cref="ActualBaseControlsViewModel" />
    /// </summary>
    private void UpdateContextMenuVisibility() => this.IsContextMenuVisible = this.IsMouseOver && this.UIControlService.CurrentUserLevel == UserRoles.Engineer;
    #endregion
}
