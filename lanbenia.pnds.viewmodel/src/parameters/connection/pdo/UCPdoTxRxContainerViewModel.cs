/*
 * Edits the settings of one PDO by wrapping a PdoSettingsDataEntry for binding: transmission types
 * and lengths as key/text lists, the COB-ID, inhibit time, event timer, sync start value and the
 * mapped objects. Change notifications from the data entry and from its COB-ID are relayed as
 * notifications for the matching view properties, and most of them also refresh ContainerCaption.
 * Mapped objects are added through the parameter wizard dialog, filtered to objects mappable in
 * this PDO's direction. Activation, sync start value and mapping edits mark the entry or the
 * module entry as modified. Detach removes both handlers the constructor attaches.
 */
namespace lanbenia.pnds.viewmodel.parameters.connection.pdo;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.shared;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.pnds.viewmodel.modules.objectdictionary;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.interfaces;
using lanbenia.techbase.utils;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

public class UCPdoTxRxContainerViewModel : BaseErrorWarningReporterViewModel
{
	private readonly IDialogService            dialogService;
	private readonly bool                      isCobEnabled;
	private readonly PdoSettingsDataEntry      dataEntry;
	private readonly IDialogMessage            _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
	private readonly ObservableCollection<KeyValuePair<int, string>> transmissionTypes = [];
	private readonly ObservableCollection<KeyValuePair<int, string>> lengthCollection = [];
	private readonly PdoMappingModuleEntry                            moduleEntry;
	private          CanAddress?                                      selectedMappedObject;

	private KeyValuePair<int, string> selectedTransmissionType;

	public UCPdoTxRxContainerViewModel(PdoMappingModuleEntry pdoMappingModuleEntry, PdoSettingsDataEntry settingsDataEntry, bool isCobEnabled = true)
	{
		this.dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();

		// A null settings entry is replaced by a fresh one with its own PdoCobID, so the
		// subscriptions below and every property reading dataEntry or PdoCobID get a non-null
		// object.
		this.dataEntry = settingsDataEntry ?? new PdoSettingsDataEntry { CobID = new PdoCobID() };
		this.isCobEnabled = isCobEnabled;
		this.moduleEntry = pdoMappingModuleEntry;

		this.PdoCobID.PropertyChanged += this.OnPdoCobIDPropertiesChanged;
		this.dataEntry.PropertyChanged += this.OnDataEntryPropertiesChanged;

		// Both lists must be filled before the next line indexes transmissionTypes. Position 1
		// holds the entry with key 255 in the order FillTransmissionTypes builds.
		this.InitLengthCollection();
		this.FillTransmissionTypes();

		this.selectedTransmissionType = this.transmissionTypes[1];

		this.InhibitTimeErrorsWarnings = new ErrorWarningReporterViewModel(this.dataEntry.InhibitTimeErrorsWarnings);
		this.EventTimerErrorsWarnings = new ErrorWarningReporterViewModel(this.dataEntry.EventTimerErrorsWarnings);
		this.PdoCobIdErrorsWarnings = new ErrorWarningReporterViewModel(this.dataEntry.CobID);
	}

	public RelayCommand AddMappingEntryCommand => new(this.OnAddMappingEntryCommand);
	public RelayCommand RemoveMappingEntryCommand => new(this.OnRemoveMappingEntryCommand);

	/// <summary>
	/// SelectedMappedObject's setter raises this again, so the remove action follows the selection.
	/// </summary>
	public bool CanRemoveMappingEntry => this.SelectedMappedObject is not null;

	/// <summary>
	///     Determines whether the group is expanded.
	/// </summary>
	public bool IsExpanded
	{
		get => this.dataEntry.IsExpanded;
		set => this.dataEntry.IsExpanded = value;
	}

	public bool IsActive
	{
		get => this.dataEntry.IsActive;
		set
		{
			// Setting the same value does nothing, while a real change marks the entry as
			// modified. OnActivate and OnDeactivate assign IsActive the value it already holds, so
			// that nested call fails this check and returns at once.
			if (this.dataEntry.IsActive != value)
			{
				this.dataEntry.IsActive       = value;
				this.dataEntry.IsModified = true;

				if (this.dataEntry.IsActive)
				{
					this.OnActivate();
				}
				else
				{
					this.OnDeactivate();
				}

				this.OnPropertyChanged();
			}
		}
	}

	public bool IsTxPdo => !this.dataEntry.IsRx;

	public string InhibitTime
	{
		get => this.dataEntry.InhibitTimeAsString;
		set => this.dataEntry.InhibitTimeAsString = value;
	}

	public ErrorWarningReporterViewModel InhibitTimeErrorsWarnings { get; }

	public string EventTimer
	{
		get => this.dataEntry.EventTimerAsString;
		set => this.dataEntry.EventTimerAsString = value;
	}

	public ErrorWarningReporterViewModel EventTimerErrorsWarnings { get; }

	public byte SyncStartValue
	{
		get => this.dataEntry.SyncStartValue;
		set
		{
			if (this.dataEntry.SyncStartValue != value)
			{
				this.dataEntry.SyncStartValue = value;
				this.dataEntry.IsModified = true;
				this.OnPropertyChanged();
			}
		}
	}

	public bool IsCobEnabled => this.isCobEnabled;

	public PdoCobID PdoCobID => this.dataEntry.CobID;

	public ErrorWarningReporterViewModel PdoCobIdErrorsWarnings { get; }

	public ObservableCollection<KeyValuePair<int, string>> TransmissionTypes => this.transmissionTypes;

	public ObservableCollection<KeyValuePair<int, string>> PdoLengthInBytes => this.lengthCollection;

	public ObservableCollection<CanAddress> MappedObjects => this.dataEntry.MappedObjects;

	public CanAddress? SelectedMappedObject
	{
		get => this.selectedMappedObject;
		set
		{
			this.selectedMappedObject = value;
			this.OnPropertyChanged( nameof( this.SelectedMappedObject ) );
			this.OnPropertyChanged( nameof( this.CanRemoveMappingEntry ) );
		}
	}

	public string ContainerCaption
	{
		get
		{
			// The caption joins the entry name, the CAN ID formatted with
			// StringFormat.String_Format_X3, the selected transmission type's text and the mapped
			// object count, separated by resource strings. It has no backing field, so it changes
			// on screen only when its change notification is raised.
			StringBuilder sb = new();
			sb.Append( this.dataEntry.Name );
			sb.Append( Resources.UCPdoTxRxContainerViewModel_ContainerCaption____0x );
			sb.Append( this.PdoCobID.CanID.ToString( StringFormat.String_Format_X3 ) );
			sb.Append( Resources.UCPdoTxRxContainerViewModel_ContainerCaption____ );
			sb.Append( this.SelectedTransmissionType.Value );
			sb.Append( Resources.UCPdoTxRxContainerViewModel_ContainerCaption____ );
			sb.Append( this.MappedObjects.Count );
			return sb.ToString();
		}
	}

	/// <summary>
	///     Determines the type of TPDO transmission.
	/// </summary>
	public KeyValuePair<int, string> SelectedTransmissionType
	{
		get
		{
			try
			{
				// The shown item is the list entry whose key equals the TransmissionType stored in
				// the data entry; a stored 1 selects the first entry made by the loop in
				// FillTransmissionTypes. A stored value with no entry, such as one from 241 to
				// 251, makes First throw and lands in the catch.
				return this.dataEntry == null
						   ? this.selectedTransmissionType
						   : this.TransmissionTypes.First( kvp => kvp.Key == this.dataEntry.TransmissionType );
			}
			catch
			{
				this.SelectedTransmissionType = this.TransmissionTypes[1];
				return this.TransmissionTypes.Last();
			}
		}
		set
		{
			this.selectedTransmissionType    = value;
			// Every key in TransmissionTypes lies between 0 and 255, so the byte cast keeps it
			// unchanged.
			this.dataEntry.TransmissionType = ( byte )value.Key;
			this.OnPropertyChanged();
			// ContainerCaption includes the transmission type text, so it must be refreshed as
			// well.
			this.OnPropertyChanged( nameof( this.ContainerCaption ) );
		}
	}

	public override bool HasErrors => this.dataEntry.HasErrors;
	public override bool HasWarnings => this.dataEntry.HasWarnings;

	public override void Detach()
	{
		this.PdoCobID.PropertyChanged    -= this.OnPdoCobIDPropertiesChanged;
		this.dataEntry.PropertyChanged -= this.OnDataEntryPropertiesChanged;
		this.InhibitTimeErrorsWarnings.Detach();
		base.Detach();
	}


	/// <summary>
	///     Initializes the collection of PDO Length entries.
	/// </summary>
	private void InitLengthCollection()
	{
		this.lengthCollection.Add( new KeyValuePair<int, string>( 8, "8" ) );
		this.lengthCollection.Add( new KeyValuePair<int, string>( 16, "16" ) );
		this.lengthCollection.Add( new KeyValuePair<int, string>( 32, "32" ) );
	}

	private bool SelectOdDialogEntryFilter( OdGroup dd )
	{
		// Accepts groups with index 0x0001 to 0x001F regardless of privacy, and non-private groups
		// with index 0x009A to 0x4998 or 0x6000 and above. A non-private 0x5000 is therefore
		// rejected, while a private 0x0010 is accepted.
		return ( dd.Index >= 0x0001 && dd.Index <= 0x001F ) || ( !dd.IsPrivate && ( ( dd.Index > 0x0099 && dd.Index < 0x4999 ) || !( dd.Index < 0x6000 ) ) );
	}

	private bool SelectOdDialogSubEntryFilter( OdElement dd )
	{
		// Sub-entries must be mappable in this PDO's direction: Rx or Both for a receive PDO, Tx
		// or Both otherwise.
		if ( this.dataEntry.IsRx )
		{
			return dd.PdoMapping == ObjectPdoMapping.Rx || dd.PdoMapping == ObjectPdoMapping.Both;
		}

		return dd.PdoMapping == ObjectPdoMapping.Tx || dd.PdoMapping == ObjectPdoMapping.Both;
	}

	private void OnAddMappingEntryCommand()
	{
		var mappingEntryWizardViewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<ParametersWizardViewModel>();
		mappingEntryWizardViewModel.ActivePage    = 1;
		mappingEntryWizardViewModel.ParameterType = SimpleParametersTypeEnumerator.Normal;

		var odTreeViewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<ObjectDictionaryTreeViewModel>();

		// A receive PDO filters both groups and sub-entries, while a transmit PDO filters only
		// sub-entries and passes null for groups.
		if ( this.dataEntry.IsRx )
		{
			odTreeViewModel.DefineEntryFilters( this.SelectOdDialogSubEntryFilter, this.SelectOdDialogEntryFilter );
		}
		else
		{
			odTreeViewModel.DefineEntryFilters( this.SelectOdDialogSubEntryFilter, null );
		}

		var dialogResult = this.dialogService.ShowDialog( mappingEntryWizardViewModel );
		// The filters are cleared as soon as the dialog closes, whatever its result, so the tree
		// view model does not keep this PDO's filters.
		odTreeViewModel.DefineEntryFilters( null, null );
		if ( dialogResult.HasValue && dialogResult.Value )
		{
			var dataEntryCollection = mappingEntryWizardViewModel.DataEntryCollection;
			var collection          = dataEntryCollection;
			if ( collection != null )
			{
				foreach ( var de in collection )
				{
					// Only selected items that are object dictionary elements become mappings.
					// Each new CanAddress takes its bit length from the device dictionary object
					// at the same index and sub-index.
					if ( de is IObjectDictionaryElement sub )
					{
						// At most 8 objects can be mapped. With 6 already mapped and 3 selected,
						// two are added, and the third shows the limit message and ends the loop.
						if ( this.dataEntry.MappedObjects.Count < 8 )
						{
							var capp = new CanAddress
							{
								Index        = sub.Index,
								SubIndex     = sub.SubIndex,
								ObjectLength = ( int )this.moduleEntry.GetPnDSystem().SystemDevice.DeviceDictionary.GetObject( sub.Index, sub.SubIndex ).BitLength,
								Description  = sub.Name
							};
							this.dataEntry.MappedObjects.Add( capp );
						}
						else
						{
							this._dialogMessageService.ShowInfo( Resources.UCPdoTxRxContainerViewModel_OnAddMappingEntryCommand_The_objects_count_exceeds_the_maximum_allowed_8_, Resources.UCPdoTxRxContainerViewModel_OnAddMappingEntryCommand_Add_item_to_list_ );
							break;
						}
					}
				}

				// The module is marked modified whenever the dialog returned true with a non-null
				// collection, even if nothing was added.
				this.moduleEntry.IsModified = true;
			}
		}
	}

	private void OnRemoveMappingEntryCommand()
	{
		// Without a selection, the command does nothing and the module stays unmodified.
		if ( this.SelectedMappedObject is not null )
		{
			this.dataEntry.MappedObjects.Remove( this.SelectedMappedObject );
			this.moduleEntry.IsModified = true;
		}
	}

	private void OnActivate()
	{
		this.IsActive = true;
	}

	private void OnDeactivate()
	{
		this.IsActive = false;
	}

	/// <summary>
	///     Event handler when a property of the PdoCobId instance has changed.
	/// </summary>
	/// <param name="sender">The sender object.</param>
	/// <param name="e">The changed property description.</param>
	private void OnPdoCobIDPropertiesChanged( object? sender, PropertyChangedEventArgs e )
	{
		this.OnPropertyChanged( nameof( this.PdoCobID ) );

		// Every COB-ID change refreshes PdoCobID, but only a change of Value refreshes the
		// caption, which shows the CAN ID.
		if ( e.PropertyName == nameof( PdoCobID.Value ) )
		{
			this.OnPropertyChanged( nameof( this.ContainerCaption ) );
		}
	}

	/// <summary>
	///     Event handler when a property of the Model object has changed.
	/// </summary>
	/// <param name="sender">The sender object.</param>
	/// <param name="e">The changed property description.</param>
	private void OnDataEntryPropertiesChanged( object? sender, PropertyChangedEventArgs e )
	{
		// Each data entry property is mapped to the view property that shows it, and HasErrors and
		// HasWarnings also refresh their tooltip texts.
		if ( e.PropertyName == nameof( PdoSettingsDataEntry.TransmissionType ) )
		{
			this.OnPropertyChanged( nameof( this.SelectedTransmissionType ) );
		}
		else if ( e.PropertyName == nameof( PdoSettingsDataEntry.InhibitTimeAsString ) )
		{
			this.OnPropertyChanged( nameof( this.InhibitTime ) );
		}
		else if ( e.PropertyName == nameof( PdoSettingsDataEntry.EventTimer ) )
		{
			this.OnPropertyChanged( nameof( this.EventTimer ) );
		}
		else if ( e.PropertyName == nameof( PdoSettingsDataEntry.HasErrors ) )
		{
			this.OnPropertyChanged( nameof( this.HasErrors ) );
			this.OnPropertyChanged( nameof( this.ErrorToolTipMessage ) );
		}
		else if ( e.PropertyName == nameof( PdoSettingsDataEntry.HasWarnings ) )
		{
			this.OnPropertyChanged( nameof( this.HasWarnings ) );
			this.OnPropertyChanged( nameof( this.WarningToolTipMessage ) );
		}
		else if ( e.PropertyName == nameof( PdoSettingsDataEntry.IsExpanded ) )
		{
			this.OnPropertyChanged( nameof( this.IsExpanded ) );
		}
		else if ( e.PropertyName == nameof( PdoSettingsDataEntry.IsActive ) )
		{
			this.OnPropertyChanged( nameof( this.IsActive ) );
		}

		// This runs for every property change of the entry, whichever branch matched, because the
		// caption combines several of its values.
		this.OnPropertyChanged( nameof( this.ContainerCaption ) );
	}
	
    private void FillTransmissionTypes()
    {
        // The resulting order is 0, 255, 254, then 1 to 240, then 252 and 253, for 245 entries in
        // all. The constructor relies on 255 being at position 1.
        this.transmissionTypes.Add(new KeyValuePair<int, string>(0, Resources.UCPdoTxRxContainerViewModel_FillTransmissionTypes___0_Sync___data_changed__acyc__synch_));
        this.transmissionTypes.Add(new KeyValuePair<int, string>(255, Resources.UCPdoTxRxContainerViewModel_FillTransmissionTypes__255_Data_changed__asynchron_));
        this.transmissionTypes.Add(new KeyValuePair<int, string>(254, Resources.UCPdoTxRxContainerViewModel_FillTransmissionTypes__254_Timer_interval));

        for (int i = 1; i <= 240; i++)
        {
            this.transmissionTypes.Add(new KeyValuePair<int, string>(i, string.Format(Resources.UCPdoTxRxContainerViewModel_FillTransmissionTypes__0_3__Sync_msg__cyclic_synchron_, i)));
        }

        this.transmissionTypes.Add(new KeyValuePair<int, string>(252, Resources.UCPdoTxRxContainerViewModel_FillTransmissionTypes__252_Synchronous_RTR_only));
        this.transmissionTypes.Add(new KeyValuePair<int, string>(253, Resources.UCPdoTxRxContainerViewModel_FillTransmissionTypes__253_Asynchronous_RTR_only));
    }

    /// <summary>
    /// Errors and warnings for the project tree come from the data entry itself, the same object
    /// behind HasErrors and HasWarnings.
    /// </summary>
    protected override IEnumerable<PnDErrorType> GetProjectTreeErrors()
    {
        return this.dataEntry.CollectTreeErrors();
    }

    protected override IEnumerable<PnDWarningType> GetProjectTreeWarnings()
    {
        return this.dataEntry.CollectTreeWarnings();
    }
}
