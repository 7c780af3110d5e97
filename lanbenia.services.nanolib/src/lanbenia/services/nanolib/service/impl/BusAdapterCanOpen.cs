/*
 * Sets up a CAN bus adapter on top of BusAdapterGeneric. It keeps a baud rate, which starts at 1M,
 * and GetBusHardwareOptions turns that rate into options for the native library. IXXAT and PEAK
 * hardware each get a bus-number option, and every hardware gets the baud-rate option.
 */
using lanbenia.services.nanolib.enums;
using lanbenia.services.nanolib.service.iface;
using Nlc;

namespace lanbenia.services.nanolib.service.impl
{
    public class BusAdapterCanOpen : BusAdapterGeneric
    {
        public BusAdapterCanOpen(NanoLibAccessor accessor, BusHardwareId busHwId) : base(accessor, busHwId)
        {
            Baudrate = CanBusBaudrate.Baudrate_1M;
        }
        public override BusType AdapterType => BusType.CAN_BUS;
        private CanBusBaudrate baudrate;
        public CanBusBaudrate Baudrate
        {
            get { return baudrate; }
            // The assignment is ignored while Connected is true, so reading the property then
            // still returns the old rate.
            set { if (!Connected) baudrate = value; }
        }

        protected override BusHardwareOptions GetBusHardwareOptions()
        {
            var busHardwareOptions = new BusHardwareOptions();

            var defaultOptions = new BusHwOptionsDefault();

            // IXXAT hardware gets bus number 0 and PEAK hardware gets bus number 1. Any other
            // hardware id gets no bus-number option.
            if (BusHardwareId.getBusHardware() == Nanolib.BUS_HARDWARE_ID_IXXAT)
                busHardwareOptions.addOption(defaultOptions.canBus.ixxat.ADAPTER_BUS_NUMBER_OPTIONS_NAME, defaultOptions.canBus.ixxat.adapterBusNumber.BUS_NUMBER_0_DEFAULT);

            if (BusHardwareId.getBusHardware() == Nanolib.BUS_HARDWARE_ID_PEAK)
                busHardwareOptions.addOption(defaultOptions.canBus.peak.ADAPTER_BUS_NUMBER_OPTIONS_NAME, defaultOptions.canBus.peak.adapterBusNumber.BUS_NUMBER_1_DEFAULT);

            // The rate is preset to 1000K, so an enum value that the switch does not list falls
            // back to 1M.
            string baud_rate = defaultOptions.canBus.baudRate.BAUD_RATE_1000K;
            switch (Baudrate)
            {
                case CanBusBaudrate.Baudrate_1M: baud_rate = defaultOptions.canBus.baudRate.BAUD_RATE_1000K; break;
                case CanBusBaudrate.Baudrate_500K: baud_rate = defaultOptions.canBus.baudRate.BAUD_RATE_500K; break;
                case CanBusBaudrate.Baudrate_250K: baud_rate = defaultOptions.canBus.baudRate.BAUD_RATE_250K; break;
                case CanBusBaudrate.Baudrate_125K: baud_rate = defaultOptions.canBus.baudRate.BAUD_RATE_125K; break;
                case CanBusBaudrate.Baudrate_50K: baud_rate = defaultOptions.canBus.baudRate.BAUD_RATE_50K; break;
                case CanBusBaudrate.Baudrate_20K: baud_rate = defaultOptions.canBus.baudRate.BAUD_RATE_20K; break;
                case CanBusBaudrate.Baudrate_10K: baud_rate = defaultOptions.canBus.baudRate.BAUD_RATE_10K; break;
            }
            // The chosen rate string is added under the CAN baud-rate option name in every case.
            busHardwareOptions.addOption(defaultOptions.canBus.BAUD_RATE_OPTIONS_NAME, baud_rate);

            return busHardwareOptions;
        }
    }
}
