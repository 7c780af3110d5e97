namespace lanbenia.pnds.viewmodel.modules.monitoring;

using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;

#pragma warning disable S4487 Fields are used via partial classes and not associated properly: IMPORTANT: Do NOT remove this fields.

/// <summary>
/// Represents the view model for the module to handle the actual values. It contains the actual visible control and performs the changes of the control.
/// This view model is related to the GroupModuleEntry (which is the holder for the individual parameters) and NOT hold the dataitem.
/// </summary>
public class ActualControlsViewModel : BaseControlViewModel
{
    /// <summary>
    /// The help service.
    /// </summary>
    private readonly IHelpService _helpService;

    /// <summary>
    /// Gets the dialog message service.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

    /// <summary>
    /// Gets an instance of the clipboard service.
    /// </summary>
    private readonly IClipboardService _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();

    private bool isActualValueControlContextMenuVisible;

    /// <summary> Initializes a new instance of the ActualControlsViewModel. </summary>
    /// <param name="entry">The data entry.</param>
    /// <param name="group">The group.</param>
    public ActualControlsViewModel(PnDActualValueModuleEntry entry, ActualGroupsViewModel group)
        : base(entry)
    {
        this._helpService = IocHandler.Instance.ServiceProvider.GetRequiredService<IHelpService>();

        this.UIControlService = IocHandler.Instance.ServiceProvider.GetRequiredService<UIControlService>();
        // This subscription is removed in Detach; the service outlives this view model.
        this.UIControlService.PropertyChanged += this.OnUiControlServicePropertyChanged;

        if (entry != null)
        {
            // The control factory reads the module entry, so the entry must be set before the
            // control is built.
            this.ModuleEntry = entry;
            this.ParentGroup = group;

            this.ActualValueControl = this.ControlFactory();
            // All three handlers are removed again in Detach before the control itself is
            // detached.
            this.ActualValueControl.RemoveControl += this.ActualValueControl_RemoveControl;
            this.ActualValueControl.CopyParameter += this.ActualValueControl_CopyParameter;
            this.ActualValueControl.PropertyChanged += this.ActulValueControlPropertyChanged;
            // The menu visibility starts from the control's current visibility and then follows it
            // through the PropertyChanged handler.
            this.IsActualValueControlContextMenuVisible = this.ActualValueControl.IsControlVisible;
        }
    }

    /// <summary>
    /// Handles the <see cref="ActualBaseControlsViewModel.CopyParameter"/> event of the <see cref="ActualBaseControlsViewModel" />.<see cref="ActualBaseControlsViewModel.CopyParameter"/>.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void ActualValueControl_CopyParameter(object sender, EventArgs e)
    {
        this.OnCopyActualValueParameter();
    }

    /// <summary>
    /// Handles the <see cref="ActualBaseControlsViewModel.RemoveControl"/> event of the <see cref="ActualBaseControlsViewModel" />.<see cref="ActualBaseControlsViewModel.RemoveControl"/>.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void ActualValueControl_RemoveControl(object sender, EventArgs e)
    {
        this.OnRemoveActualValueParameter();
    }

    /// <summary>Release all resources.  </summary>
    public override void Detach()
    {
        this.UIControlService.PropertyChanged -= this.OnUiControlServicePropertyChanged;

        // The handlers are removed before the child control is detached, so no late event from it
        // reaches this view model.
        this.ActualValueControl.RemoveControl -= this.ActualValueControl_RemoveControl;
        this.ActualValueControl.CopyParameter -= this.ActualValueControl_CopyParameter;
        this.ActualValueControl.PropertyChanged -= this.ActulValueControlPropertyChanged;

        this.ActualValueControl.Detach();

        base.Detach();
    }

    /// <summary> Gets the UI control service.</summary>
    protected UIControlService UIControlService
    {
        get;
        set;
    }

    /// <summary>Gets a value indicating whether this instance is enabled drag and drop.</summary>
    /// <value><c>true</c> if this instance is enabled drag and drop; otherwise, <c>false</c>.</value>
    public bool IsEnabledDragAndDrop
    {
        get
        {
            return !this.UIControlService.IsCommisioningMode;
        }
    }

    /// <summary>Gets the properties actual values controls command.</summary>
    public RelayCommand PropertiesActualValuesControlsCommand
    {
        get
        {
            // The command can run only outside commissioning mode, the same rule used for drag and
            // drop.
            return new RelayCommand(this.OnPropertiesActualValuesControls, this.IsEnabledDragAndDropMethod);
        }
    }

    /// <summary>Gets the actual value control click command.</summary>
    public RelayCommand ActualValueControlClickCommand
    {
        get
        {
            return new RelayCommand(this.OnActualValueControlClick);
        }
    }

    /// <summary>Gets the parent group.</summary>
    public ActualGroupsViewModel ParentGroup
    {
        get;
    }

    /// <summary> Gets a value indicating whether this <see cref="ActualControlsViewModel"/> is visible. </summary>
    public bool IsActualValueControlContextMenuVisible
    {
        get
        {
            return this.isActualValueControlContextMenuVisible;
        }

        set
        {
            this.isActualValueControlContextMenuVisible = value;
            this.OnPropertyChanged("IsActualValueControlContextMenuVisible");
        }
    }

    /// <summary>Gets the copy actual value parameter command.</summary>
    public RelayCommand CopyActualValueParameterCommand
    {
        get
        {
            return new RelayCommand(this.OnCopyActualValueParameter);
        }
    }

    /// <summary>Gets the remove actual value parameter command.</summary>
    public RelayCommand RemoveActualValueParameterCommand
    {
        get
        {
            return new RelayCommand(this.OnRemoveActualValueParameter);
        }
    }

    /// <summary> Gets the type of the Control. See <see cref="ActualBaseControlsViewModel"/>.</summary>
    public ActualBaseControlsViewModel ActualValueControl
    {
        get;
    }

    /// <summary>
    /// Gets the acutal PnD actual value entry.
    /// </summary>
    /// <value>Returns null if DataEntry is not from type <see cref="PnDActualValueModuleEntry"/>.</value>
    public PnDActualValueModuleEntry? PnDActualValueModuleEntry
    {
        get
        {
            return this.ModuleEntry as PnDActualValueModuleEntry;
        }
    }

    /// <summary>Determines whether [is enabled drag and drop method].</summary>
    /// <returns><c>true</c> if this instance is enabled drag and drop; otherwise, <c>false</c>.</returns>
    private bool IsEnabledDragAndDropMethod()
    {
        return !this.UIControlService.IsCommisioningMode;
    }

    /// <summary>Creates an control view model according to the <see cref="PnDActualValueModuleEntry.ControlType"/> property.</summary>
    /// <returns>The inherited instance of the <see cref="ActualBaseControlsViewModel"/> class.</returns>
    /// <exception cref="System.ComponentModel.InvalidEnumArgumentException"></exception>
    private ActualBaseControlsViewModel ControlFactory()
    {
        // The entry must be a PnDActualValueModuleEntry here; Unknown and any unlisted control
        // type throw InvalidEnumArgumentException.
        switch (this.PnDActualValueModuleEntry!.ControlType)
        {
            case ActualValuesControlTypeEnum.Text:
                return new TextActualValuesControlViewModel(this.ModuleEntry);

            case ActualValuesControlTypeEnum.Led1:
                return new NanoPc.ViewModels.ActualValues.Led1ActualValuesControlViewModel(this.ModuleEntry);

            case ActualValuesControlTypeEnum.Led8:
                return new Led8ActualValuesControlViewModel(this.ModuleEntry);

            case ActualValuesControlTypeEnum.MonitorText:
                return new MonitorTextValuesControlViewModel(this.ModuleEntry);

            case ActualValuesControlTypeEnum.Unknown:
            default:
                throw new InvalidEnumArgumentException("Illegal control type");
        }
    }

    /// <summary>Is used to keep track of the <see cref="ActualBaseControlsViewModel.IsControlVisible"/> state and update the <see cref="ActualControlsViewModel.IsActualValueControlContextMenuVisible"/> property.</summary>
    /// <param name="sender">Sender which calls this method.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void ActulValueControlPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(this.ActualValueControl.IsControlVisible))
        {
            // The group mirrors the control's visibility into its own context menu flag.
            this.IsActualValueControlContextMenuVisible = this.ActualValueControl.IsControlVisible;
        }
    }

    /// <summary>Called when [properties actual values controls].</summary>
    private void OnPropertiesActualValuesControls()
    {
        this.ActualValueControl.OpenPropertiesDialog(true);
    }

    /// <summary>Called when [actual value control click].</summary>
    private void OnActualValueControlClick()
    {
        var helpTopicIndex = this.ModuleEntry.HelpTopicIndex;

        // The existing dialog is reused rather than a new one being created.
        this.ActualValueControl.OpenPropertiesDialog(false);

        // Help is sent only for a non-empty topic and only when the help service has automatic
        // refresh switched on.
        if (helpTopicIndex != null && !string.IsNullOrEmpty(helpTopicIndex) && this._helpService.AutoRefreshHelp)
        {
            WeakReferenceMessenger.Default.Send(new NotificationMessage<string>(helpTopicIndex, "ShowHelpByIndex"));
        }
    }

    /// <summary>Called when [copy actual value parameter].</summary>
    private void OnCopyActualValueParameter()
    {
        this._clipboard.CopyModuleEntry(this.ModuleEntry);
    }

    /// <summary>Called when [remove actual value parameter].</summary>
    private void OnRemoveActualValueParameter()
    {
        var actualValue = this.PnDActualValueModuleEntry!;
        // The confirmation is asked before the entry is checked, so the question appears even when
        // the entry has the wrong type.
        var delete = this._dialogMessageService.ShowQuestion(Resources.msgAreYouSure, Resources.msgDelete);

        if (actualValue != null && delete)
        {
            // The entry is removed from its group first and disposed afterwards, so the group
            // never keeps a disposed entry.
            this.ParentGroup.Group.RemoveActualValueModuleEntry(actualValue);
            (actualValue as PropertyChangedPublisher)!.Dispose();
        }
    }

    /// <summary>Called when [UI control service property changed].</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnUiControlServicePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(this.UIControlService.IsCommisioningMode))
        {
            this.OnPropertyChanged(nameof(this.IsEnabledDragAndDrop));
            this.OnPropertyChanged(nameof(this.PropertiesActualValuesControlsCommand));
        }
    }
}
