/*
 * Binds a project data structure module to a view. It exposes the module's key/value property
 * list, relays its error and warning state, and writes edits from a property cell back into both
 * that list and the module's Name, Version or Description. Services come from the global IoC
 * container at construction, and the constructor subscribes to change events on the module and on
 * UIControlService, which Detach removes again. Context menu visibility and drag-and-drop
 * enablement are recomputed from hover state, the current user level and commissioning mode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.service.ui;
using lanbenia.techbase.general;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Serilog;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace lanbenia.pnds.viewmodel.modules;

public partial class ActualBaseViewModel : BaseErrorWarningReporterViewModel {
    private string windowCaption;

    /// <summary>
    /// The toolkit generates IsMouseOver from this field; MouseEnter and MouseLeave set it before
    /// recomputing the menu visibility.
    /// </summary>
    [ObservableProperty]
    private bool _isMouseOver;
    [ObservableProperty]
    private bool _isContextMenuVisible = true;

    protected readonly PnDProjectDataStructure StructureModule;

    /// <summary>
    /// Resolved in a field initializer, so it is already available when the constructor body runs
    /// and whenever OnCurrentCellChanged parses a cell.
    /// </summary>
    protected readonly IUCPropertiesTypeService _ucPropertiesTypeService = IocHandler.Instance.ServiceProvider.GetRequiredService<IUCPropertiesTypeService>();

    public ActualBaseViewModel(PnDProjectDataStructure pndModule) {
        StructureModule = pndModule;
        StructureModule.PropertyChanged += StructureModulePropertyChanged;

        ModelessDialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IModelessDialogService>();
        ProjectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
        DialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
        UIControlService = IocHandler.Instance.ServiceProvider.GetRequiredService<UIControlService>();
        UIControlService.PropertyChanged += OnUiControlServicePropertyChanged;
    }

    /// <summary>
    /// Removes both handlers added in the constructor, so that neither the module nor
    /// UIControlService keeps calling into this view model after the view is discarded.
    /// </summary>
    public override void Detach() {
        UIControlService.PropertyChanged -= OnUiControlServicePropertyChanged;

        StructureModule.PropertyChanged -= StructureModulePropertyChanged;
        base.Detach();
    }

    public RelayCommand<object> CurrentCellChanged => new(OnCurrentCellChanged);

    public string WindowCaption {
        get => windowCaption;
        set {
            windowCaption = value;
            OnPropertyChanged(nameof(WindowCaption));
        }
    }

    /// <summary>
    /// Read live from the module; StructureModulePropertyChanged raises the change notifications
    /// for these two flags.
    /// </summary>
    public override bool HasErrors => StructureModule.HasErrors;

    public override bool HasWarnings => StructureModule.HasWarnings;

    protected UIControlService UIControlService { get; set; }

    /// <summary>
    /// Drag and drop is enabled only outside commissioning mode; OnUiControlServicePropertyChanged
    /// raises the notification when that mode changes.
    /// </summary>
    public bool IsEnabledDragAndDrop => IsEnabledDragAndDropMethod();

    public ObservableCollection<PnDKeyValuePair> Properties => StructureModule.Properties;

    protected bool IsEnabledDragAndDropMethod() {
        return !UIControlService.IsCommisioningMode;
    }

    protected IModelessDialogService ModelessDialogService { get; set; }

    protected IDialogService DialogService { get; set; }

    protected IProjectService ProjectService { get; set; }

    /// <summary>
    /// Copies Name, Version and Description into the property list, keyed by each PropertiesType's
    /// description text, and adds any entry that is missing.
    /// </summary>
    protected void RefreshProjectProperties() {
        UpdatePropertyValueByKey(PropertiesType.Name.GetDescription(), StructureModule.Name);
        UpdatePropertyValueByKey(PropertiesType.Version.GetDescription(), StructureModule.Version);
        UpdatePropertyValueByKey(PropertiesType.Description.GetDescription(), StructureModule.Description);
        WindowCaption = StructureModule.Name;
    }

    protected override System.Collections.Generic.IEnumerable<PnDErrorType> GetProjectTreeErrors() => StructureModule.CollectTreeErrors();

    protected override System.Collections.Generic.IEnumerable<PnDWarningType> GetProjectTreeWarnings() => StructureModule.CollectTreeWarnings();

    private void StructureModulePropertyChanged(object sender, PropertyChangedEventArgs e) {
        // HasErrors and HasWarnings delegate to the module, so a module change must be raised
        // again here, together with the tooltip text built from the same tree errors or warnings.
        if (e.PropertyName == nameof(HasErrors)) {
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ErrorToolTipMessage));
        }
        else if (e.PropertyName == nameof(HasWarnings)) {
            OnPropertyChanged(nameof(HasWarnings));
            OnPropertyChanged(nameof(WarningToolTipMessage));
        }
    }

    private void UpdatePropertyValueByKey(string key, string value) {
        // Only the first entry whose key is equal is updated; a missing key appends a new entry at
        // the end of the list.
        PnDKeyValuePair targetKeyValue = StructureModule.Properties.FirstOrDefault(i => i.Key == key);
        if (targetKeyValue != null) {
            int index = StructureModule.Properties.IndexOf(targetKeyValue);
            StructureModule.Properties[index].Value = value;
        } else {
            StructureModule.Properties.Add(new PnDKeyValuePair() { Key = key, Value = value });
        }
    }

    public virtual void OnCurrentCellChanged(object sender) {
        // The properties type service turns the sender into a key/value pair. A null result skips
        // every update, but the project is still marked as changed below.
        var targetKeyValue = _ucPropertiesTypeService.ParseTargetKeyValue(sender);

        if (targetKeyValue != null) {
            var targetProperty = Properties.FirstOrDefault(item => item.Key.Equals(targetKeyValue.Key));
            if (targetProperty != null) {
                targetProperty.Value = targetKeyValue.Value;
                ProjectService.HasChanged = true;
            }

            // The pair is then mapped to a PropertiesType. Only Name, Version and Description are
            // written into the module, and Name also renames the caption. Any other type is logged
            // as a warning.
            var typeProperties = _ucPropertiesTypeService.ParsePropertyTypeDescription(targetKeyValue);
            if (typeProperties != null) {
                switch (typeProperties) {
                    case PropertiesType.Name:
                        StructureModule.Name = targetKeyValue.Value;
                        WindowCaption = StructureModule.Name;
                        break;
                    case PropertiesType.Version:
                        StructureModule.Version = targetKeyValue.Value;
                        break;
                    case PropertiesType.Description:
                        StructureModule.Description = targetKeyValue.Value;
                        break;
                    default:
                        Log.Warning("Properties View",$"Unable to update the value of the property '{typeProperties}' in '{this}'.");
                        break;
                }
            }
        }
        ProjectService.HasChanged = true;
        // Raises a notification named "Name", which is what nameof yields for
        // StructureModule.Name.
        OnPropertyChanged(nameof(StructureModule.Name));
    }

    private void OnUiControlServicePropertyChanged(object sender, PropertyChangedEventArgs e) {
        // Runs on every service change, whatever property changed, so a change of CurrentUserLevel
        // also hides or shows the menu.
        UpdateContextMenuVisibility();

        if (e.PropertyName == nameof(UIControlService.IsCommisioningMode)) {
            OnPropertyChanged(nameof(IsEnabledDragAndDrop));
        }
    }

    [RelayCommand]
    private void MouseEnter() {
        IsMouseOver = true;
        UpdateContextMenuVisibility();
    }

    [RelayCommand]
    private void MouseLeave() {
        IsMouseOver = false;
        UpdateContextMenuVisibility();
    }

    /// <summary>
    /// The menu shows only while hovering and only for the Expert role; the initial true value holds
    /// until the first recompute.
    /// </summary>
    private void UpdateContextMenuVisibility() {
        IsContextMenuVisible = IsMouseOver && UIControlService.CurrentUserLevel == UserRoles.Expert;
    }

}
