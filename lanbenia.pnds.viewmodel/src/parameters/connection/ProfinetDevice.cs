using System.Linq;
using lanbenia.pnds.service.comm;

namespace lanbenia.pnds.viewmodel.parameters.connection
{
    /// <summary>
    /// A PROFINET device a DCP scan found, with its name and addresses as the bus settings show and
    /// edit them; the NanoLib device it wraps is what the adapter's blink, reset and setup take.
    /// </summary>
    public class ProfinetDevice
    {
        public ProfinetDevice(Nlc.ProfinetDevice nlcProfinetDevice)
        {
            NlcProfinetDevice = nlcProfinetDevice;
        }

        public Nlc.ProfinetDevice NlcProfinetDevice { get; }

        public string DeviceName => NlcProfinetDevice.deviceName;

        public string MacAddress
        {
            get
            {
                var mac = NlcProfinetDevice.macAddress;
                return BusAddressConverter.MacAddressToString(Enumerable.Range(0, mac.Count).Select(i => mac[i]).ToArray());
            }
        }

        public string IpAddress => BusAddressConverter.IpToString(NlcProfinetDevice.ipAddress);

        public string NetworkMask => BusAddressConverter.IpToString(NlcProfinetDevice.netMask);

        public string Gateway => BusAddressConverter.IpToString(NlcProfinetDevice.defaultGateway);

        public override string ToString() => $"{DeviceName} ({IpAddress}, {MacAddress})";
    }
}
