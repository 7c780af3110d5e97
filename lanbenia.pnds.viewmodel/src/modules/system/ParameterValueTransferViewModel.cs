/*
 * Builds and maintains a list of writable parameter entries from the current project's system for
 * value transfer, rebuilding it only while the system settings tab is visible. Visibility arrives
 * as a messenger notification. Connection-state changes, toggling ShowSelectedParameters and
 * IsSafeValue changes on a listed entry all trigger a rebuild. Each rebuild unhooks
 * PropertyChanged from the old entries, builds a new collection and hooks the new entries, so that
 * a Value change makes matching entries raise ValueAsString. Closing the project and Dispose
 * unhook the entries, and Dispose also removes the project service handlers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.ioc;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace lanbenia.pnds.viewmodel.modules.system;


public sealed class ParameterValueTransferViewModel : ObservableRecipient, IDisposable
{
    /// <summary>
    /// Property names compared against and raised in Element_PropertyChanged.
    /// </summary>
    private const string _valueStr = "Value";
    private const string _valueAsStringStr = "ValueAsString";

    private readonly IProjectService _projectService;

    private bool _isVisibleUC;
    private bool _showSelectedParameters;

    /// <summary>
    /// Starts empty but is set to null when the project closes, which is why detach, attach and
    /// AnyWriteableObject check for null.
    /// </summary>
    private ObservableCollection<DataEntryBase> _elementList = [];


    /// <summary>
    /// Read/write entries allowed to transfer.
    /// </summary>
    private readonly List<ModuleEntryType> _editTypes =
    [
        ModuleEntryType.Boolean,
        ModuleEntryType.Signed8,
        ModuleEntryType.Unsigned8,
        ModuleEntryType.Signed16,
        ModuleEntryType.Unsigned16,
        ModuleEntryType.Signed32,
        ModuleEntryType.Unsigned32,
        ModuleEntryType.FloatingPoint32
    ];



    public ParameterValueTransferViewModel()
    {
        _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
        _projectService.ConnectionStateChanged += _projectService_ConnectionStateChanged;
        _projectService.ProjectClosing += OnProjectClosing;

        // Only notifications named TabSystemSettingsIsVisible are handled. True rebuilds the list;
        // false only unhooks the entries and leaves the list in place.
        WeakReferenceMessenger.Default.Register<lanbenia.wpfbase.messages.galasoft.NotificationMessage<bool>>(this, (recipient, message) =>
        {
            if (message.Notification == "TabSystemSettingsIsVisible")
            {
                _isVisibleUC = message.Content;

                if (_isVisibleUC)
                    UpdateElementList();
                else
                    DetachCollection();
            }
        });
    }

    public void Dispose()
    {
        DetachCollection();
        _projectService.ConnectionStateChanged -= _projectService_ConnectionStateChanged;
        _projectService.ProjectClosing -= OnProjectClosing;
    }

    /// <summary>
    /// The current project has been closed, so the element list is cleared.
    /// </summary>
    private void OnProjectClosing()
    {
        DetachCollection();
        ElementList = null;
    }

    private void _projectService_ConnectionStateChanged(object? sender, SystemConnectionChangedEventArgs e)
    {
        UpdateElementList();
    }

    private void UpdateElementList()
    {
        // While hidden nothing is rebuilt; only the AnyWriteableObject notification below is
        // raised.
        if (_isVisibleUC)
        {
            // Unhook the old entries before replacing the list so they stop calling
            // Element_PropertyChanged.
            DetachCollection();

            List<DataEntryBase> currentTypeList = new List<DataEntryBase>();

            if (_projectService?.CurrentSystem?.Groups is not null)
            {
                List<DataEntryBase> writableAndSafe = [];
                List<DataEntryBase> writableAndUnsafe = [];

                // OfType skips groups of other types, and the exact type check excludes
                // PnDActualValuesGroup itself but not types derived from it.
                foreach (PnDPropertiesGroup? g in _projectService.CurrentSystem.Groups.OfType<PnDPropertiesGroup>())
                {
                    if (g.GetType() != typeof(PnDActualValuesGroup))
                    {
                        // Keeps only the entry types in _editTypes, sorted by PositionNo within
                        // each group, while groups keep their enumeration order.
                        foreach (ModuleEntry module in g.ModuleEntries.Where(m => _editTypes.Contains(m.Type)).OrderBy(m => m.PositionNo))
                        {
                            if (module.DataEntry is IObjectDictionaryElement p)
                            {
                                // Only ReadWrite and ReadWriteInput entries qualify as
                                // transferable.
                                if (module.DataEntry.Access == ObjectAccess.ReadWrite ||
                                    module.DataEntry.Access == ObjectAccess.ReadWriteInput)
                                {
                                    if (p.IsSafeValue)
                                        writableAndSafe.Add(module.DataEntry);
                                    else
                                        writableAndUnsafe.Add(module.DataEntry);
                                }
                            }
                        }
                    }
                }

                // Example: with safe entries [A, B] and unsafe [C], the list is [A, B] when
                // ShowSelectedParameters is true and [A, B, C] otherwise, so safe entries always
                // come first.
                if (_showSelectedParameters)
                    currentTypeList = new List<DataEntryBase>(writableAndSafe);
                else
                {
                    currentTypeList = new List<DataEntryBase>(writableAndSafe);
                    currentTypeList.AddRange([.. writableAndUnsafe]);

                }
            }

            // With no system or no groups this sets an empty collection, not null.
            ElementList = new ObservableCollection<DataEntryBase>(currentTypeList);
            AttachCollection();
        }

        // Raised on every call, even while hidden, so bindings recompute after any change to the
        // list.
        OnPropertyChanged("AnyWriteableObject");
    }

    public bool AnyWriteableObject => ElementList != null && ElementList.Any();

    public bool ShowSelectedParameters
    {
        get => _showSelectedParameters;
        set
        {
            // The equality check avoids a rebuild when the value is unchanged.
            if (value != _showSelectedParameters)
            {
                _showSelectedParameters = value;
                OnPropertyChanged("ShowSelectedParameters");
                UpdateElementList();
            }
        }
    }

    private void DetachCollection()
    {
        if (ElementList != null)
        {
            foreach (DataEntryBase item in ElementList)
            {
                item.PropertyChanged -= Element_PropertyChanged;
            }
        }
    }

    private void AttachCollection()
    {
        if (ElementList != null)
        {
            foreach (DataEntryBase item in ElementList)
            {
                item.PropertyChanged += Element_PropertyChanged;
            }
        }
    }


    private void Element_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == _valueStr)
        {
            // Matching by ID means every listed entry that shares the sender's ID, the sender
            // included, refreshes its ValueAsString binding.
            foreach (DataEntryBase dataEntry in _elementList.Where(a => a.ID == ((IObjectDictionaryElement)sender).ID))
            {
                dataEntry.OnPropertyChanged(_valueAsStringStr);
            }
        }
        else if (e.PropertyName == "IsSafeValue" && sender is IObjectDictionaryElement)
        {
            // A safety flag change moves an entry between the safe and unsafe lists, so the whole
            // list is rebuilt rather than patched.
            UpdateElementList();
        }
    }

    public ObservableCollection<DataEntryBase> ElementList
    {
        get => _elementList;
        set
        {
            // No equality check, so ElementList is raised on every assignment. The setter neither
            // hooks entries nor raises AnyWriteableObject, which is left to the callers.
            _elementList = value;
            OnPropertyChanged("ElementList");
        }
    }
}
