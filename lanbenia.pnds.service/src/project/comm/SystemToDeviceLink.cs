/*
 * Binds a project system to a physical or virtual device by bus ID and keeps the UI informed of
 * connection state and system selection. LinkSystemToDevice unlinks when the target system or the
 * link data is unusable. Otherwise it disconnects the current system, hands the bus IDs to the new
 * one, and reconnects only if the old system had been connected while the adapter is connected. It
 * can block the calling thread while it waits for the old device to disconnect.
 */
using System;
using System.Linq;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using lanbenia.pnds.core.Properties;
using lanbenia.pnds.service.comm;
using Nlc;

namespace lanbenia.pnds.service.project.comm
{
    /// <summary>
    /// Represents the link between a physical or virtual drive and system
    /// </summary>
    public class SystemToDeviceLink : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only to check IsAdapterConnected before reconnecting; when it is null, no
        /// reconnection happens.
        /// </summary>
        private readonly ICommService communicationService;

        public SystemToDeviceLink(ICommService commService)
        {
            this.communicationService = commService;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public string BusId { get; set; }

        public string SecondaryBusId { get; set; }

        public string DeviceName { get; set; }

        private SystemConnectionState connectionState;
        public SystemConnectionState ConnectionState 
        {
            get { return connectionState; }
            set
            {
                connectionState = value;
                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<string> systemsNames = [];
        public ObservableCollection<string> SystemsNames
        {
            get { return systemsNames; }
            set
            {
                systemsNames = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Plain auto-properties such as this one raise no PropertyChanged, unlike ConnectionState,
        /// SystemsNames and SystemIndex.
        /// </summary>
        public ObservableCollection<PnDSystem> AvailableSystems { get; set; }

        public PnDSystem LinkedSystem { get; set; }

        private int systemIndex;
        public int SystemIndex
        {
            get { return systemIndex; }
            set
            {
                systemIndex = value;
                NotifyPropertyChanged();
            }
        }

        public string SystemName { get; set; }

        public void LinkSystemToDevice(PnDSystem system, SystemToDeviceLink link)
        {
            // Captured before anything changes, so it reflects the old link's state and drives the
            // reconnect decision at the end.
            bool wasSystemPreviouslyConnected = this.LinkedSystem?.SystemDevice.IsConnectedAny ?? false;
            // disconnect from drive, if this doesn't change link
            if (system == null || link.BusId == "-1" || link.BusId == int.MaxValue.ToString() || string.IsNullOrEmpty(link.DeviceName))
            {
                // Unlinking disconnects the old device and resets its bus IDs to the not-specified
                // text, while BusId, SecondaryBusId and DeviceName of this link keep their old
                // values.
                if (this.LinkedSystem != null)
                {
                    this.LinkedSystem.SystemDevice.Disconnect();
                    this.LinkedSystem.SystemDevice.Id.BusId = Resources.common_Not_specified;
                    this.LinkedSystem.SystemDevice.Id.SecondaryBusId = string.Empty;
                }
                this.LinkedSystem = null;
                return;
            }

            // disconnect from already stored system device
            if (this.LinkedSystem?.SystemDevice != null)
            {
                this.LinkedSystem.SystemDevice?.Disconnect();

                //when disconnecting we must wait for our disconnect to actually occur before reconnecting to new system
                int acc = 0;
                // Polls every 200 ms for at most 100 rounds, about 20 seconds, and carries on even
                // if the device never reports Disconnected.
                while (this.LinkedSystem.SystemDevice.ConnectionState != DeviceConnectionStateInfo.Disconnected && acc < 100)
                {
                    Thread.Sleep(200);
                    acc++;
                }

                this.LinkedSystem.SystemDevice.Id.BusId = Resources.common_Not_specified;
                this.LinkedSystem.SystemDevice.Id.SecondaryBusId = string.Empty;
            }

            this.LinkedSystem = system;

            this.BusId = link.BusId;
            this.SecondaryBusId = link.SecondaryBusId;
            this.DeviceName = link.DeviceName;
            // The new system may already be connected under other IDs, so it is disconnected
            // before its bus IDs are overwritten.
            if (this.LinkedSystem.SystemDevice.IsConnectedAny)
            {
                this.LinkedSystem.SystemDevice.Disconnect();
            }

            this.LinkedSystem.SystemDevice.Id.BusId = this.BusId;
            this.LinkedSystem.SystemDevice.Id.SecondaryBusId = this.SecondaryBusId;

            // try to connect new system to device if there was one previously connected
            // For ex the PNDS started with the connection to a device over the EasyStartUp Dialog, but without system->didive map in the project.json
            if (communicationService?.IsAdapterConnected == true && wasSystemPreviouslyConnected == true)
            {
                // A system that was not connected before relinking stays disconnected afterwards.
                this.LinkedSystem.SystemDevice.Connect();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters raise the event
        /// without passing a string.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChangedEventHandler eventHandler = PropertyChanged;
            eventHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
