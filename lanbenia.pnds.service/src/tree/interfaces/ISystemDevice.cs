/*
 * Contract for one device in the application. It gives the device's bus id, sampler, object
 * dictionary, identity data, controller status and connection state. Object dictionary entries can
 * be read and written by 16-bit index and 8-bit subindex, and motion commands can be run. It also
 * covers NanoJ programs, firmware, bootloader and NanoJ updates with progress callbacks, and
 * storing or restoring parameter categories. It inherits emergency stop handling and raises events
 * for connection state, unit state, log items and NanoJ status.
 */
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project.comm;
using lanbenia.pnds.model.enums;
using lanbenia.services.nanolib.service.iface;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace lanbenia.pnds.service.tree.interfaces
{
    public interface ISystemDevice : IEmergencyStoppable, IObjectDictionaryComm, INotifyPropertyChanged
    {
        /// <summary>
        /// Bus address of the device, editable through ISystemDeviceBusId.
        /// </summary>
        public ISystemDeviceBusId Id { get; }

        // Use this library object to provide the resources and basic features to the rest of the application
        public IDeviceSampler Sampler { get; }

        // use for P1 and higher
        public bool IsProfinetControllerEnabled { get; }

        public ushort DeviceSpecificControlWord { get; }

        public ObjectDictionary DeviceDictionary { get; }

        #region Functions

        /// <summary>
        /// Releases the sampler exposed by Sampler.
        /// </summary>
        public void FreeSampler();

        /// <summary>
        /// Sets real time logging callback
        /// </summary>
        /// <param name="loggingCallback"></param>
        /// <param name="logModule"></param>
        void SetLoggingCallback(Nlc.NlcLoggingCallback loggingCallback, Nlc.LogModule logModule);

        /// <summary>
        /// Unsets currently set real time logging callback
        /// </summary>
        void UnsetLoggingCallback();

        /// <summary>
        /// Reboots the device within a uint time-out and returns whether that succeeded.
        /// </summary>
        bool Reboot(uint timeOut);

        #endregion

        #region IObjectDictionaryComm impl

        /// <summary>
        /// Adds a collection of comm object entries together with an interval;
        /// RemoveCommObjectEntryCollection takes the same collection back out.
        /// </summary>
        public bool AddCommObjectEntryCollection(CommObjectEntryCollection objectEntryCollection, long interval);

        public bool RemoveCommObjectEntryCollection(CommObjectEntryCollection objectEntryCollection);

        public bool ReadCommObjects(CommObjectEntryCollection objectEntryCollection);

        public bool WriteCommObjects(CommObjectEntryCollection objectEntryCollection);

        /// <summary>
        /// Reads the entry at index and subindex as a long; ReadString and ReadBytes use the same
        /// addressing for other value forms.
        /// </summary>
        public long ReadObject(ushort index, byte subIndex);

        /// <summary>
        /// canThrow defaults to false when callers omit it.
        /// </summary>
        public ObjectEntryDataType ReadDataType(ushort index, bool canThrow = false);

        public bool ObjectExistsOnDevice(ushort index, byte subindex);

        public string ReadString(ushort index, byte subIndex);

        public byte[] ReadBytes(ushort index, byte subIndex);

        /// <summary>
        /// WriteObject returns a success flag, while WriteObjectEx returns nothing and
        /// WriteObjectAsync takes only an int value.
        /// </summary>
        public bool WriteObject(ushort index, byte subIndex, long value);

        public void WriteObjectEx(ushort index, byte subIndex, long value);

        public bool WriteObjectDictionaryBytes(ushort index, byte subIndex, byte[] bytes);

        /// <summary>
        /// The two overloads write an element either from raw bytes or from a long value.
        /// </summary>
        public bool WriteObjectDictionaryElement(IObjectDictionaryElement elm, byte[] bytes);

        public bool WriteObjectDictionaryElement(IObjectDictionaryElement elm, long value);

        public bool WriteObjectAsync(ushort index, byte subIndex, int value);
        #endregion

        public string GetBusDeviceState();

        void SetBusDeviceState(string busState);

        void UpdateFirmware(byte[] firmwareData, TransferUpdateEventHandler transferUpdateEventHandler);

        void UpdateBootloader(byte[] bootloaderData, TransferUpdateEventHandler transferUpdateEventHandler);

        void UpdateNanoJ(byte[] nanoJData, TransferUpdateEventHandler transferUpdateEventHandler);

        /// <summary>
        /// Both parameters are optional: odXML defaults to null and isCustomOD to false.
        /// </summary>
        void SetObjectDictionary(string odXML = null, bool isCustomOD = false);

        event SystemConnectionChangedEventHandler ConnectionStateChanged;

        event EventHandler UnitStateChanged;

        #region perhaps reimplemented later

        /// <summary>
        /// General hardware logging initialisation for PnD.
        /// </summary>
        public void InitLogging();

        /// <summary>
        /// Shuts logging process down.
        /// </summary>
        public void ShutdownLogging();

        public event NanolibLogEventHandler LogItem;

        #endregion

        #region Connection info

        /// <summary>
        /// Status polling can be switched on or off, while its ushort interval is read-only.
        /// </summary>
        public bool StatusPollingActive { get; set; }

        public ushort PollingInterval { get; }

        public string DeviceName { get; }

        public string NanolibDeviceId { get; }
        
        public uint ProductCode { get; }
        public string HardwareVersion { get; }

        public string FirmwareBuildId { get; }

        public string BootloaderBuildId { get; }

        public byte[] Uid { get; }

        public uint BootloaderVersion { get; }

        /// <summary>
        /// Nullable, so a device may report no hardware group.
        /// </summary>
        public uint? HardwareGroup { get; }

        public string SerialNumber { get; }

        #endregion

        #region controller status info
        public ushort ActualErrorCode { get; }

        public ushort StatusWord { get; }

        public int NanoJStatus { get; }

        public int SupportedModes { get; }

        public bool FirmwareSamplerSupported { get; }

        public event NanoJStatusChangedHandler NanoJStatusChanged;
        #endregion

        #region Connectivity info

        /// <summary>
        /// Four separate flags describe connectivity: connected in any way, disconnected, connected
        /// in firmware, or connected in bootloader.
        /// </summary>
        public bool IsConnectedAny { get; }

        public bool IsDisconnected { get; }

        public bool IsConnectedFirmware { get; }

        public bool IsConnectedBootloader { get; }

        Nlc.DeviceConnectionStateInfo ConnectionState { get; }
        #endregion

        #region NanoJ
        public uint NanoJVersion { get; }

        public bool ReadNanoJVersion();

        #endregion

        #region Connectivity methods
        public SystemConnectionState SystemConnectionState { get; }

        /// <summary>
        /// Connect and Disconnect each have a Sync counterpart.
        /// </summary>
        public void Connect();
        public void ConnectSync();

        public void Disconnect();
        public void DisconnectSync();

        public bool AutoConnect { get; set; }
  
        #endregion

        #region Controller methods

        /// <summary>
        /// Starts the NanoJ program and returns its resulting status.
        /// </summary>
        public NanoJProgramStatus RunNanoJProgram();

        public void SetModeProfileVelocity();

        /// <summary>
        /// Both state changes return whether they succeeded.
        /// </summary>
        public bool SetStateOperationEnable();

        public bool SetStateSwitchedOn();

        public void SetVelocityParameters(int velocity, int acceleration, int deceleration);

        public bool MoveInTorqueMode(long targetTorque, long maxTorque, long torqueSlope);

        public void MotorStop();

        public void MotorQuickStop();

        public void MotorAutoSetup();

        /// <summary>
        /// relative selects a move relative to the current position instead of to an absolute
        /// target.
        /// </summary>
        public bool MoveToPosition(long targetPosition, long targetVelocity, long accleration, long deceleration, bool relative);
        #endregion

        public void UpdateStatusWord();

        public bool IsDeviceNameInLogMessage(string nanolibLogMessage); 

        #region devicestore specific
        /// <summary>
        /// Store and restore both take a category byte, and the matching IsStoreCommandFinished or
        /// IsRestoreCommandFinished call is asked with the same category.
        /// </summary>
        public void StoreParametersByCategory(byte category);

        public bool IsStoreCommandFinished(byte category);

        public void RestoreParametersByCategory(byte category);

        public bool IsRestoreCommandFinished(byte category);
        #endregion

        #region NanoJ Service

        int GetErrorCodeNanoJ();
        #endregion

        void ClearDeviceError();

        List<string> GetDeviceErrorList();

        void RebootAndDisconnect();

        void RemoveProgramNanoJ();
    }
}
