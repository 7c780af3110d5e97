using System.Collections.Generic;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.services.nanolib.enums;
using lanbenia.services.nanolib.service.iface;
using lanbenia.wpfbase.utils;
using System.ComponentModel;

namespace lanbenia.pnds.service.comm;

/// <summary>
/// Handles the discovery of the devices and manage the connection with the different <see cref="IBusAdapter"/>.
/// It also share the current <see cref="IBusAdapter"/>.
/// <para>Share all the avaible and managed <see cref="ISystemDevice"/>.</para>
/// </summary>
public interface ICommService : INotifyPropertyChanged, IBusTypeProvider, IEmergencyStoppable
{
    /// <summary>
    /// An adapter has been disconnected
    /// </summary>
    event Action AdapterDisconnected;

    /// <summary>
    /// The State of a <see cref="ISystemDevice"/> has been changed.
    /// </summary>
    event SystemDeviceConnectionStateUpdatedHandler SystemDeviceConnectionStateUpdated;

    /// <summary>
    /// The State of a <see cref="ISystemDevice"/> has been changed, Any <see cref="ISystemDevice"/> is connected or not
    /// </summary>
    event SystemDeviceIsConnectedAnyUpdatedHandler SystemDeviceIsConnectedAnyUpdated;

    /// <summary>
    /// Reports scan progress through the standard ProgressChangedEventArgs percentage and user
    /// state.
    /// </summary>
    event ProgressChangedEventHandler ScanBusProgressUpdated;

    /// <summary>
    /// Started the scan process
    /// </summary>
    event Action ScanStarted;
    /// <summary>
    /// Stopped the scan process.
    /// </summary>
    event Action ScanFinished;

    /// <summary>
    /// The bus type chosen for scanning and connecting; the baud rate and parity settings below
    /// only matter for their matching bus.
    /// </summary>
    BusType SelectedBusType { get; set; }

    /// <summary>
    /// Used only when the selected bus is CAN.
    /// </summary>
    CanBusBaudrate CanBusBaudrate { get; set; }

    /// <summary>
    /// Used only when the selected bus is Modbus RTU; set it together with the parity below.
    /// </summary>
    ModbusRtuBaudrate ModbusRtuBaudrate { get; set; }

    /// <summary>
    /// Parity for Modbus RTU; it has to match the devices on the line or they will not answer.
    /// </summary>
    ModbusRtuParity ModbusRtuParity { get; set; }

    /// <summary>
    /// Returns the list of connections adapters found locally
    /// </summary>
    ReadOnlyObservableCollectionWithEvents<IBusAdapter> Adapters { get; }

    /// <summary>
    /// Returns the selected <see cref="IBusAdapter"/> for the communication
    /// </summary>
    IBusAdapter Adapter { get; }

    /// <summary>
    /// Returns the list of registered and managed <see cref="ISystemDevice"/> 
    /// </summary>
    ReadOnlyObservableCollectionWithEvents<ISystemDevice> SystemDevices { get; }

    /// <summary>
    /// Returns the list of scanned <see cref="ISystemDevice"/> 
    /// </summary>
    ReadOnlyObservableCollectionWithEvents<IDeviceBusId> ScannedDevices { get; }

    /// <summary>
    /// Returns if the <see cref="Adapters"/> is connected
    /// </summary>
    bool IsAdapterConnected { get; }

    /// <summary>
    /// Returns if the scan is in progress
    /// </summary>
    bool Scanning { get; }

    /// <summary>
    /// Scan for all the available Adapter and populate <see cref="Adapters"/> collection.
    /// </summary>
    void ScanAdapters();

    /// <summary>
    /// Wraps the Nanolib's GetAllAdapters method, to get a list of all found adapters
    /// connected to this system.
    /// </summary>
    /// <returns>List of all found IBusAdapter devices</returns>
    List<IBusAdapter> GetAllAdapters();

    /// <summary>
    /// Select the specified <see cref="IBusAdapter"/>, populate <see cref="Adapter"/> collection.
    /// </summary>
    /// <param name="busAdapter"><see cref="IBusAdapter"/> to select.</param>
    void SelectAdapter(IBusAdapter busAdapter);

    /// <summary>
    /// Connects selected specified <see cref="IBusAdapter"/>
    /// </summary>
    /// <returns>Return true if successfully connected, false if not.</returns>
    bool ConnectSelectedAdapter();

    /// <summary>
    /// Connects specified <see cref="IBusAdapter"/>
    /// </summary>
    /// <returns>Return true if successfully connected, false if not.</returns>
    bool ConnectAdapter(IBusAdapter busAdapter);

    /// <summary>
    /// Disconnects currently connected <see cref="IBusAdapter"/>
    /// </summary>
    void DisconnectAdapter();

    /// <summary>
    /// Set the new state of any registered <see cref="ISystemDevice"/> on the bus
    /// </summary>
    /// <param name="busState">BusState to set.</param>
    void SetBusDevicesState(string busState);

    /// <summary>
    /// Starts the scan Process
    /// </summary>
    void ScanBusDevicesStart();

    /// <summary>
    /// Stop the scan Process
    /// </summary>
    void ScanBusDevicesStop();

    /// <summary>
    /// Create a new <see cref="ISystemDevice"/> from the given data.
    /// <para>One <see cref="ISystemDevice"/> can have the same <see cref="DeviceBusId"/> than another, but not both <see cref="ISystemDevice"/>.<see cref="ISystemDevice.IsConnected"/></para>
    /// </summary>
    /// <param name="deviceDescriptor">descriptor of our <see cref="ISystemDevice"/></param>
    /// <param name="odXML">optional object dictionary XML of the device</param>
    /// <returns>The new <see cref="ISystemDevice"/></returns>
    ISystemDevice NewSystemDevice(DeviceDescriptor deviceDescriptor, string odXML = null);


    /// <summary>
    /// <para>Delete the specified <see cref="ISystemDevice"/>.</para>
    /// </summary>
    /// <param name="systemDevice">The <see cref="ISystemDevice"/> to delete.</param>
    /// <returns>true if the specified <see cref="ISystemDevice"/> was found and deleted, false otherwise.</returns>
    bool DeleteSystemDevice(ISystemDevice systemDevice);

    /// <summary>
    /// <para>Clear the list of managed <see cref="ISystemDevice"/></para>
    /// </summary>
    void ClearSystemDevices();
}

/// <summary>
/// Each log item arrives as key/value string pairs, so the handler has to look up the fields it
/// needs by key.
/// </summary>
public delegate void NanolibLogEventHandler(object sender, Dictionary<string, string> logItem);

/// <summary>
/// Respond with the current connection state of a <see cref="ISystemDevice"/>
/// In case of AutomaticDrive it also checks for a <see cref="IServo"/>
/// </summary>
/// <param name="sender">The <see cref="ISystemDevice"/> that sends the response</param>
/// <param name="systemConnectionState">The current system connection state <see cref="SystemConnectionState"/></param>
public delegate void SystemDeviceConnectionStateUpdatedHandler(object sender, SystemConnectionState systemConnectionState);

/// <summary>
/// Event to refelect system states
/// </summary>
/// <param name="sender">Sender of the Event</param>
/// <param name="isConnectedAny">True if any <see cref="ISystemDevice"/> is in connect state</param>
public delegate void SystemDeviceIsConnectedAnyUpdatedHandler(object sender, bool isConnectedAny);
