using lanbenia.services.nanolib.enums;
using lanbenia.services.nanolib.service.iface;
using Nlc;

namespace lanbenia.services.nanolib.service.impl
{
    /**
     * @brief This class provides the Modbus RTU functionality of the BusAdapterGeneric.
     */
    public class BusAdapterModbusRtu : BusAdapterGeneric
    {

        /**
         * @brief This property holds the default baudrate for new Modbus RTU communication.
         */
        public static ModbusRtuBaudrate defaultBaudrate = ModbusRtuBaudrate.Baudrate_19200;
        /**
         * @brief This property holds the default parity for new Modbus RTU communication.
         */
        public static ModbusRtuParity defaultParity = ModbusRtuParity.Even;

        /// <summary>
        /// Instance fields copy the static defaults when the adapter is built, so later changes to
        /// the defaults only affect adapters built afterwards.
        /// </summary>
        private ModbusRtuBaudrate baudrate = defaultBaudrate;
        private ModbusRtuParity parity = defaultParity;

        /**
         * @brief This is the constructor of the adapter.
         * @param accessor The NanoLibAccessor instance to be used for communication.
         * @param busHwId The bus hardware id of the represented serial bus.
         */
        public BusAdapterModbusRtu(NanoLibAccessor accessor, BusHardwareId busHwId) : base(accessor, busHwId)
        {
        }

        /**
         * @brief This method returns the bus type of Modbus RTU.
         */
        public override BusType AdapterType
        {
            get { return BusType.MODBUS_RTU; }
        }

        /**
         * @brief This property holds the baudrate for Modbus RTU communication.
         * It may only be adjusted before the bus is connected.
         */
        public ModbusRtuBaudrate Baudrate
        {
            get
            {
                return baudrate;
            }
            set
            {
                // do not allow to change baudrate once bus has been connected
                if (!Connected)
                {
                    baudrate = value;
                }
            }
        }

        /**
         * @brief This property holds the parity for Modbus RTU communication.
         * It may only be adjusted before the bus is connected.
         */
        public ModbusRtuParity Parity {
            get
            {
                return parity;
            }
            set
            {
                // do not allow to change parity once bus has been connected
                if (!Connected)
                {
                    parity = value;
                }
            }
         }

        /**
         * @brief This method returns the special options for the hardware bus.
         * @return The special options for the hardware bus.
         */
        protected override BusHardwareOptions GetBusHardwareOptions()
        {
            BusHardwareOptions opts = new BusHardwareOptions();
            BusHwOptionsDefault defaults = new BusHwOptionsDefault();

            // Initial values match the static defaults and apply when the enum holds a value that
            // no case below handles.
            var baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_19200;
            var parityOpt = defaults.modbusSerialBus.parity.EVEN;

            switch (Baudrate)
            {
                case ModbusRtuBaudrate.Baudrate_7200:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_7200;
                    break;
                case ModbusRtuBaudrate.Baudrate_9600:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_9600;
                    break;
                case ModbusRtuBaudrate.Baudrate_14400:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_14400;
                    break;
                case ModbusRtuBaudrate.Baudrate_19200:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_19200;
                    break;
                case ModbusRtuBaudrate.Baudrate_38400:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_38400;
                    break;
                case ModbusRtuBaudrate.Baudrate_56000:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_56000;
                    break;
                case ModbusRtuBaudrate.Baudrate_57600:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_57600;
                    break;
                case ModbusRtuBaudrate.Baudrate_115200:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_115200;
                    break;
                case ModbusRtuBaudrate.Baudrate_128000:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_128000;
                    break;
                case ModbusRtuBaudrate.Baudrate_256000:
                    baudOpt = defaults.modbusSerialBus.baudRate.BAUD_RATE_256000;
                    break;
            }

            switch (Parity)
            {
                case ModbusRtuParity.None:
                    parityOpt = defaults.modbusSerialBus.parity.NONE;
                    break;
                case ModbusRtuParity.Odd:
                    parityOpt = defaults.modbusSerialBus.parity.ODD;
                    break;
                case ModbusRtuParity.Even:
                    parityOpt = defaults.modbusSerialBus.parity.EVEN;
                    break;
            }


            // These two options are the subclass defaults; AdditionalOptions are applied after
            // them by GetMergedOptions.
            opts.addOption(defaults.modbusSerialBus.BAUD_RATE_OPTIONS_NAME, baudOpt);
            opts.addOption(defaults.modbusSerialBus.PARITY_OPTIONS_NAME, parityOpt);
            return opts;
        }
    }
}
