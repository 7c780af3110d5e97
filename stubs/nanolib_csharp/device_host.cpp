// Stand-in for the device host library "nanolib_csharp" (not the real library): the simulated
// devices. One bus hardware entry per protocol, one device found on each, an in-memory object
// dictionary per device (defaults from a small table, then what is written is read back),
// connection state, the sampler and uploads that take the bytes and report their progress.
#include "device_host.h"

#include <algorithm>

namespace standin {

const char *const BUS_HARDWARE_ID_PROTOCOL_CANOPEN = "CANopen";
const char *const BUS_HARDWARE_ID_IXXAT = "ixxat";
const char *const BUS_HARDWARE_ID_ZK_USB_CAN = "zk-usb-can";
const char *const BUS_HARDWARE_ID_PEAK = "peak";
const char *const BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU = "Modbus RTU";
const char *const BUS_HARDWARE_ID_SERIAL_PORT = "serial";
const char *const BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP = "Modbus VCP";
const char *const BUS_HARDWARE_ID_PROTOCOL_MSC = "MSC";
const char *const BUS_HARDWARE_ID_LANBENIA_VCP = "lanbenia-vcp";
const char *const BUS_HARDWARE_ID_USB_BUS = "usb";
const char *const BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP = "Modbus TCP";
const char *const BUS_HARDWARE_ID_NETWORK = "network";
const char *const BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API = "RESTful API";
const char *const BUS_HARDWARE_ID_PROTOCOL_ETHERCAT = "EtherCAT";
const int LANBENIA_VENDOR_ID = 0x4C42;

static const uint32_t PROFINET_IP = 0xC0A8010A; // 192.168.1.10

static uint32_t key(OdIndex at) { return (uint32_t(at.index) << 8) | at.subIndex; }

static OdValue number(int64_t value, uint32_t bitLength) {
    OdValue v;
    v.number = value;
    v.bitLength = bitLength;
    return v;
}

static OdValue text(const std::string &value) {
    OdValue v;
    v.isNumber = false;
    v.bytes.assign(value.begin(), value.end());
    v.bitLength = uint32_t(value.size() * 8);
    return v;
}

static SimDevice makeDevice(const BusHardwareId &bus, uint32_t deviceId, uint32_t serial) {
    SimDevice d;
    d.id.busHardwareId = bus;
    d.id.deviceId = deviceId;
    d.id.description = "Stand-in drive";
    d.od[key({0x1000, 0})] = number(0x00020192, 32);  // device type
    d.od[key({0x1008, 0})] = text("Stand-in drive");   // device name
    d.od[key({0x1009, 0})] = text("HW-1.0");           // hardware version
    d.od[key({0x100A, 0})] = text("FW-STANDIN-0001");  // software version
    d.od[key({0x1018, 0})] = number(4, 8);             // identity
    d.od[key({0x1018, 1})] = number(LANBENIA_VENDOR_ID, 32);
    d.od[key({0x1018, 2})] = number(0x00000001, 32);   // product code
    d.od[key({0x1018, 3})] = number(0x00010000, 32);   // revision
    d.od[key({0x1018, 4})] = number(serial, 32);       // serial number
    d.od[key({0x4042, 1})] = number(0x00050000, 32);   // firmware version
    d.od[key({0x6040, 0})] = number(0, 16);            // control word
    d.od[key({0x6041, 0})] = number(0x0250, 16);       // status word
    return d;
}

DeviceHost &DeviceHost::instance() {
    static DeviceHost host;
    return host;
}

DeviceHost::DeviceHost() {
    busHardware = {
        {BUS_HARDWARE_ID_IXXAT, BUS_HARDWARE_ID_PROTOCOL_CANOPEN, "0", "", "Stand-in CAN adapter"},
        {BUS_HARDWARE_ID_SERIAL_PORT, BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU, "/dev/ttyS0", "", "Stand-in serial port"},
        {BUS_HARDWARE_ID_USB_BUS, BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP, "/dev/ttyACM0", "", "Stand-in USB (VCP)"},
        {BUS_HARDWARE_ID_USB_BUS, BUS_HARDWARE_ID_PROTOCOL_MSC, "/media/standin", "", "Stand-in USB (MSC)"},
        {BUS_HARDWARE_ID_NETWORK, BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP, "eth0", "", "Stand-in network (Modbus TCP)"},
        {BUS_HARDWARE_ID_NETWORK, BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API, "eth0", "", "Stand-in network (REST)"},
        {BUS_HARDWARE_ID_NETWORK, BUS_HARDWARE_ID_PROTOCOL_ETHERCAT, "eth1", "", "Stand-in network (EtherCAT)"},
    };
    busOpen.assign(busHardware.size(), false);
    busState.assign(busHardware.size(), "");
    for (size_t i = 0; i < busHardware.size(); i++) {
        // The REST device is the one PROFINET DCP finds, so its id is its IP address.
        uint32_t id = busHardware[i].protocol == BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API ? PROFINET_IP : 1;
        devices.push_back(makeDevice(busHardware[i], id, uint32_t(1000 + i)));
    }
    profinetDevice.deviceName = "standin-drive";
    profinetDevice.deviceVendor = "Stand-in";
    const uint8_t mac[6] = {0x02, 0x00, 0x00, 0x00, 0x00, 0x01};
    std::copy(mac, mac + 6, profinetDevice.macAddress);
    profinetDevice.ipAddress = PROFINET_IP;
    profinetDevice.netMask = 0xFFFFFF00;
    profinetDevice.defaultGateway = 0xC0A80101;
}

int DeviceHost::busIndex(const BusHardwareId &id) const {
    for (size_t i = 0; i < busHardware.size(); i++) {
        if (busHardware[i] == id) return int(i);
    }
    return -1;
}

SimDevice *DeviceHost::findDevice(const BusHardwareId &bus, uint32_t deviceId) {
    for (auto &d : devices) {
        if (d.id.busHardwareId == bus && d.id.deviceId == deviceId) return &d;
    }
    return nullptr;
}

AddedDevice *DeviceHost::device(DeviceHandle handle, Result &result, bool needConnected) {
    auto it = added.find(handle.value);
    if (it == added.end()) {
        result.fail(InvalidArguments, "No device is added under handle " + std::to_string(handle.value));
        return nullptr;
    }
    if (needConnected && !it->second.connected) {
        result.fail(CommunicationError, "Device " + it->second.id.toString() + " is not connected");
        return nullptr;
    }
    return &it->second;
}

void DeviceHost::read(AddedDevice &dev, OdIndex at, Result &result, OdValue &out) {
    auto it = dev.device->od.find(key(at));
    if (it == dev.device->od.end()) {
        char text[64];
        snprintf(text, sizeof text, "Object 0x%04X:%02X does not exist", at.index, at.subIndex);
        result.fail(ODDoesNotExist, text);
        return;
    }
    out = it->second;
}

void DeviceHost::write(AddedDevice &dev, OdIndex at, const OdValue &value) { dev.device->od[key(at)] = value; }

// The callbacks below run without the host lock held, so a C# handler may call back in from any thread.

ResultDeviceIds DeviceHost::scan(const BusHardwareId &bus, NlcScanBusCallback *callback) {
    ResultDeviceIds result;
    DeviceId device;
    {
        std::lock_guard<std::recursive_mutex> guard(lock);
        int i = busIndex(bus);
        if (i < 0 || !busOpen[i]) {
            result.fail(BusUnavailable, "Bus hardware " + bus.toString() + " is not open");
            return result;
        }
        device = devices[i].id;
    }
    std::vector<DeviceId> found;
    auto report = [&](int info, int data) { return callback == nullptr || !callback->callback(info, found, data).error; };
    if (!report(ScanStart, 0) || !report(ScanProgress, 50)) {
        result.fail(OperationAborted, "Scan aborted");
        return result;
    }
    found.push_back(device);
    if (!report(ScanFoundDevice, 100) || !report(ScanFinished, 100)) {
        result.fail(OperationAborted, "Scan aborted");
        return result;
    }
    result.value = found;
    return result;
}

ResultVoid DeviceHost::upload(DeviceHandle handle, const std::vector<uint8_t> &data, NlcDataTransferCallback *callback, int target) {
    ResultVoid result;
    {
        std::lock_guard<std::recursive_mutex> guard(lock);
        if (device(handle, result, true) == nullptr) return result;
    }
    if (data.empty()) {
        result.fail(InvalidArguments, "No data to upload");
        return result;
    }
    auto report = [&](int info, int data) {
        if (callback == nullptr || !callback->callback(info, data).error) return true;
        result.fail(OperationAborted, "Upload aborted");
        return false;
    };
    if (!report(TransferInit, 0)) return result;
    for (int percent = 10; percent <= 100; percent += 10) {
        if (!report(TransferProgress, percent)) return result;
    }
    {
        std::lock_guard<std::recursive_mutex> guard(lock);
        AddedDevice *dev = device(handle, result, true);
        if (dev == nullptr) return result;
        (target == UploadNanoJ ? dev->device->nanoJ : target == UploadFirmware ? dev->device->firmware : dev->device->bootloader) = data;
    }
    if (target != UploadNanoJ && !report(TransferReboot, 100)) return result;
    report(TransferFinished, 100);
    return result;
}

ResultVoid DeviceHost::startSampler(DeviceHandle handle, SamplerNotify *notify, int64_t applicationData) {
    ResultVoid result;
    std::vector<SampleData> samples;
    int state;
    {
        std::lock_guard<std::recursive_mutex> guard(lock);
        AddedDevice *dev = device(handle, result, true);
        if (dev == nullptr) return result;
        if (dev->samplerState == SamplerUnconfigured) {
            result.fail(InvalidOperation, "The sampler is not configured");
            return result;
        }
        // The samples of one run: each configured object, read from the device, per period.
        const SamplerConfiguration &config = dev->samplerConfig;
        uint32_t period = config.periodMilliseconds == 0 ? 1 : config.periodMilliseconds;
        uint32_t count = std::min<uint32_t>(std::max<uint32_t>(config.durationMilliseconds / period, 1), 1000);
        SampleData data;
        data.iterationNumber = 0;
        for (uint32_t n = 0; n < count; n++) {
            for (const OdIndex &at : config.trackedAddresses) {
                auto it = dev->device->od.find(key(at));
                SampledValue v;
                v.value = it == dev->device->od.end() ? 0 : it->second.number;
                v.collectTimeMsec = uint64_t(n) * period;
                data.sampledValues.push_back(v);
            }
        }
        dev->samples.assign(1, data);
        dev->samplerLastError = ResultVoid();
        // A normal run ends at once; repetitive and continuous runs go on until stopped.
        dev->samplerState = config.mode == ModeNormal ? SamplerCompleted : SamplerRunning;
        samples = dev->samples;
        state = dev->samplerState;
    }
    if (notify != nullptr) notify->notify(ResultVoid(), state, samples, applicationData);
    return result;
}

ResultVoid NlcScanBusCallback::callback(int info, const std::vector<DeviceId> &devicesFound, int data) {
    if (delegate0 == nullptr) return ResultVoid();
    auto *r = static_cast<ResultVoid *>(delegate0(info, const_cast<std::vector<DeviceId> *>(&devicesFound), data));
    return r == nullptr ? ResultVoid() : *r;
}

ResultVoid NlcDataTransferCallback::callback(int info, int data) {
    if (delegate0 == nullptr) return ResultVoid();
    auto *r = static_cast<ResultVoid *>(delegate0(info, data));
    return r == nullptr ? ResultVoid() : *r;
}

void SamplerNotify::notify(const ResultVoid &lastError, int samplerState, const std::vector<SampleData> &sampleDatas, int64_t applicationData) {
    if (delegate0 == nullptr) return;
    delegate0(const_cast<ResultVoid *>(&lastError), samplerState, const_cast<std::vector<SampleData> *>(&sampleDatas), applicationData);
}

} // namespace standin
