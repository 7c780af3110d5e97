// Stand-in for the device host library "nanolib_csharp" (not the real library): the simulated
// devices. One bus hardware entry per protocol, one device found on each, an in-memory object
// dictionary per device (defaults from a small table, then what is written is read back; store and
// restore take their signatures, a restore takes effect at the next reboot), a plain CiA 402
// drive, connection state, the sampler with its triggers and uploads that take the bytes, report
// their progress and give the device the identity of an uploaded firmware or bootloader.
#include "device_host.h"

#include <algorithm>
#include <cmath>
#include <thread>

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

static OdValue readOnly(OdValue v) {
    v.readOnly = true;
    return v;
}

static SimDevice makeDevice(const BusHardwareId &bus, uint32_t deviceId, uint32_t serial) {
    SimDevice d;
    d.id.busHardwareId = bus;
    d.id.deviceId = deviceId;
    d.id.description = "Stand-in drive";
    d.od[key({0x1000, 0})] = readOnly(number(0x00020192, 32));  // device type
    d.od[key({0x1008, 0})] = readOnly(text("Stand-in drive"));   // device name
    d.od[key({0x1009, 0})] = readOnly(text("HW-1.0"));           // hardware version
    d.od[key({0x100A, 0})] = readOnly(text("FW-STANDIN-0001"));  // software version
    d.od[key({0x1018, 0})] = readOnly(number(4, 8));             // identity
    d.od[key({0x1018, 1})] = readOnly(number(LANBENIA_VENDOR_ID, 32));
    d.od[key({0x1018, 2})] = readOnly(number(0x00000001, 32));   // product code
    d.od[key({0x1018, 3})] = readOnly(number(0x00010000, 32));   // revision
    d.od[key({0x1018, 4})] = readOnly(number(serial, 32));       // serial number
    d.od[key({0x4042, 1})] = number(0x00050000, 32);             // firmware version
    d.od[key({0x1001, 0})] = readOnly(number(0, 8));             // error register
    d.od[key({0x1003, 0})] = number(0, 8);                       // number of errors in the error field
    d.od[key({0x2300, 0})] = number(0, 32);                      // NanoJ control
    d.od[key({0x2301, 0})] = readOnly(number(0, 32));            // NanoJ status, follows the control
    d.od[key({0x2302, 0})] = readOnly(number(0, 32));            // NanoJ error code
    d.od[key({0x2800, 0})] = readOnly(number(2, 8));             // reboot settings
    d.od[key({0x2800, 1})] = number(0, 32);                      // reboot command
    d.od[key({0x2800, 2})] = number(0, 32);                      // reboot delay in ms
    d.od[key({0x2500, 0x20})] = number(0, 32);                   // NanoJ output: active moving test step
    d.od[key({0x603F, 0})] = readOnly(number(0, 16));            // error code
    d.od[key({0x6040, 0})] = number(0, 16);                      // control word
    d.od[key({0x6041, 0})] = readOnly(number(0x0250, 16));       // status word, set by the drive
    d.od[key({0x6060, 0})] = number(0, 8);                       // modes of operation
    d.od[key({0x6061, 0})] = readOnly(number(0, 8));             // modes of operation display
    d.od[key({0x6064, 0})] = readOnly(number(0, 32));            // position actual value
    d.od[key({0x606C, 0})] = readOnly(number(0, 32));            // velocity actual value
    d.od[key({0x6071, 0})] = number(0, 16);                      // target torque
    d.od[key({0x6072, 0})] = number(1000, 16);                   // max torque
    d.od[key({0x607A, 0})] = number(0, 32);                      // target position
    d.od[key({0x6081, 0})] = number(1000, 32);                   // profile velocity (units per second here)
    d.od[key({0x6083, 0})] = number(1000, 32);                   // profile acceleration
    d.od[key({0x6084, 0})] = number(1000, 32);                   // profile deceleration
    d.od[key({0x6087, 0})] = number(1000, 32);                   // torque slope
    d.od[key({0x60FF, 0})] = number(0, 32);                      // target velocity (units per second here)
    d.od[key({0x4040, 0})] = readOnly(text(std::to_string(serial))); // serial number as a string
    // CiA 301 store (0x1010) and restore (0x1011) parameters by category 1..12; 1 = on command.
    for (uint16_t index : {0x1010, 0x1011}) {
        d.od[key({index, 0})] = readOnly(number(12, 8));
        for (uint8_t category = 1; category <= 12; category++) d.od[key({index, category})] = number(1, 32);
    }
    d.od[key({0x2101, 0})] = readOnly(number(0, 32));            // fieldbus module availability: none
    d.od[key({0x2005, 0})] = number(136, 8);                     // CANopen baud rate (1M)
    const int64_t nodeId = 1;
    d.od[key({0x2009, 0})] = number(nodeId, 8);                  // CANopen node id
    // CiA 301 PDOs, eight each way: communication 0x1400+n (receive, sub-indexes 1..5) and 0x1800+n
    // (transmit, 1..6): COB-ID, transmission type, inhibit time, reserved, event timer, SYNC start.
    // The first four have the predefined COB-IDs plus the node id, the others are not valid (bit 31).
    // Mapping 0x1600+n and 0x1A00+n: count and eight IIIISSLL entries; PDO 1 maps the control word
    // (receive) and the status word (transmit) as CiA 402 does.
    for (uint16_t n = 0; n < 8; n++) {
        for (uint16_t communication : {0x1400, 0x1800}) {
            bool rx = communication == 0x1400;
            uint16_t at = uint16_t(communication + n), mapping = uint16_t(at + 0x200);
            d.od[key({at, 0})] = readOnly(number(rx ? 5 : 6, 8));
            d.od[key({at, 1})] = number(n < 4 ? (rx ? 0x200 : 0x180) + 0x100 * n + nodeId : 0x80000000, 32);
            d.od[key({at, 2})] = number(0xFF, 8);
            d.od[key({at, 3})] = number(0, 16);
            d.od[key({at, 4})] = number(0, 8);
            d.od[key({at, 5})] = number(0, 16);
            if (!rx) d.od[key({at, 6})] = number(0, 8);
            d.od[key({mapping, 0})] = number(n == 0 ? 1 : 0, 8);
            for (uint8_t entry = 1; entry <= 8; entry++) d.od[key({mapping, entry})] = number(n == 0 && entry == 1 ? (rx ? 0x60400010 : 0x60410010) : 0, 32);
        }
    }
    d.od[key({0x2010, 0})] = number(0x01, 32);                   // IP configuration: static IP
    d.od[key({0x2011, 0})] = number(PROFINET_IP, 32);            // static IPv4 address
    d.od[key({0x2012, 0})] = number(0xFFFFFF00, 32);             // static IPv4 subnet mask
    d.od[key({0x2013, 0})] = number(0xC0A80101, 32);             // static IPv4 gateway
    d.od[key({0x2028, 0})] = number(1, 8);                       // Modbus slave address
    d.od[key({0x202A, 0})] = number(19200, 32);                  // Modbus RTU baud rate
    d.od[key({0x202D, 0})] = number(4, 8);                       // Modbus RTU parity (even)
    // Control loop tuning (TuningService): P and I of position, velocity, flux and torque current
    // (closed loop) and torque current (open loop), defaults of 010's tuning_control_settings.json.
    const int64_t tuning[] = {15000, 0, 25000, 80, 500000, 5000, 500000, 5000, 600000, 100000};
    d.od[key({0x3210, 0})] = readOnly(number(10, 8));
    for (uint8_t sub = 1; sub <= 10; sub++) d.od[key({0x3210, sub})] = number(tuning[sub - 1], 32);
    d.defaults = d.od;
    return d;
}

DeviceHost &DeviceHost::instance() {
    // Never destroyed, so a sampler thread still waiting at process exit finds its host.
    static DeviceHost *host = new DeviceHost();
    return *host;
}

DeviceHost::DeviceHost() {
    // Listed as a host lists them, not grouped by protocol; the loopback interface offers REST
    // but no PROFINET DCP.
    busHardware = {
        {BUS_HARDWARE_ID_NETWORK, BUS_HARDWARE_ID_PROTOCOL_ETHERCAT, "eth1", "", "Stand-in network (EtherCAT)"},
        {BUS_HARDWARE_ID_NETWORK, BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API, "eth0", "", "Stand-in network (REST)"},
        {BUS_HARDWARE_ID_USB_BUS, BUS_HARDWARE_ID_PROTOCOL_MSC, "/media/standin", "", "Stand-in USB (MSC)"},
        {BUS_HARDWARE_ID_IXXAT, BUS_HARDWARE_ID_PROTOCOL_CANOPEN, "0", "", "Stand-in CAN adapter"},
        {BUS_HARDWARE_ID_NETWORK, BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP, "eth0", "", "Stand-in network (Modbus TCP)"},
        {BUS_HARDWARE_ID_USB_BUS, BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP, "/dev/ttyACM0", "", "Stand-in USB (VCP)"},
        {BUS_HARDWARE_ID_NETWORK, BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API, "lo", "", "Stand-in loopback (REST)"},
        {BUS_HARDWARE_ID_SERIAL_PORT, BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU, "/dev/ttyS0", "", "Stand-in serial port"},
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
    // A USB drive answers on its storage port (MSC) as the drive of its serial port (VCP).
    BusHardwareId at = bus;
    if (bus.busHardware == BUS_HARDWARE_ID_USB_BUS && bus.protocol == BUS_HARDWARE_ID_PROTOCOL_MSC) {
        for (const auto &b : busHardware) {
            if (b.busHardware == BUS_HARDWARE_ID_USB_BUS && b.protocol == BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP) at = b;
        }
    }
    for (auto &d : devices) {
        if (d.id.busHardwareId == at && d.id.deviceId == deviceId) return &d;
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

// CiA 301 abort codes the callers tell the refusals apart by.
static const uint32_t ABORT_WRITE_READ_ONLY = 0x06010002, ABORT_NO_OBJECT = 0x06020000, ABORT_NO_SUB_INDEX = 0x06090011,
                      ABORT_NOT_STORED = 0x08000020;
// Signatures ("save", "load", "boot", "rst" + delay digit) in ASCII, low byte first.
static const uint32_t SIGNATURE_SAVE = 0x65766173, SIGNATURE_LOAD = 0x64616F6C, SIGNATURE_BOOT = 0x746F6F62, SIGNATURE_RST = 0x747372;

static bool missing(SimDevice &d, OdIndex at, Result &result) {
    if (d.od.count(key(at))) return false;
    auto next = d.od.lower_bound(key({at.index, 0}));
    bool indexThere = next != d.od.end() && (next->first >> 8) == at.index;
    char text[64];
    snprintf(text, sizeof text, "Object 0x%04X:%02X does not exist", at.index, at.subIndex);
    result.fail(ODDoesNotExist, text);
    result.exCode = indexThere ? ABORT_NO_SUB_INDEX : ABORT_NO_OBJECT;
    return true;
}

void DeviceHost::read(AddedDevice &dev, OdIndex at, Result &result, OdValue &out) {
    advance(*dev.device);
    if (!missing(*dev.device, at, result)) out = dev.device->od[key(at)];
}

void DeviceHost::write(AddedDevice &dev, OdIndex at, const OdValue &value, Result &result) {
    SimDevice &d = *dev.device;
    if (missing(d, at, result)) return;
    OdValue &to = d.od[key(at)];
    if (to.readOnly) {
        char text[64];
        snprintf(text, sizeof text, "Object 0x%04X:%02X is read only", at.index, at.subIndex);
        result.fail(ODInvalidAccess, text);
        result.exCode = ABORT_WRITE_READ_ONLY;
        return;
    }
    // Store and restore take only their signature and keep reading 1. The stand-in keeps what is
    // written across a reboot, so a store has nothing more to do; a restore of category 1 ("All")
    // brings the table's defaults back at the next reboot (CiA 301); the other categories hold
    // none of the stand-in's objects.
    if (at.index == 0x1010 || at.index == 0x1011) {
        if (value.number != (at.index == 0x1010 ? SIGNATURE_SAVE : SIGNATURE_LOAD)) {
            char text[64];
            snprintf(text, sizeof text, "Object 0x%04X:%02X takes only its signature", at.index, at.subIndex);
            result.fail(GeneralError, text);
            result.exCode = ABORT_NOT_STORED;
        } else if (at.index == 0x1011 && at.subIndex == 1) {
            d.restorePending = true;
        }
        return;
    }
    to = value;
    if (at.index == 0x2800 && at.subIndex == 1 && (value.number == SIGNATURE_BOOT || (value.number & 0xFFFFFF) == SIGNATURE_RST)) reboot(d);
    if (at.index == 0x6060) d.od[key({0x6061, 0})].number = value.number; // the mode is taken at once
    if (at.index == 0x6040) command(d, value.number);
    // NanoJ control bit 0 runs the uploaded program (status bit 0); without one it is an error (bit 2).
    if (at.index == 0x2300) d.od[key({0x2301, 0})].number = (value.number & 1) == 0 ? 0 : d.nanoJ.empty() ? 4 : 1;
}

// ---- the drive ----------------------------------------------------------------------------------
// Control word commands (CiA 402): disable voltage (xxxx xx0x) and quick stop (xxxx x01x) lead to
// "switch on disabled", shutdown (xxxx x110) to "ready to switch on", switch on (xxxx 0111) to
// "switched on", enable operation (xxxx 1111) to "operation enabled". Leaving operation enabled
// stops the motor at once. In operation enabled a rising bit 4 starts the mode's job: in profile
// position (mode 1) a move to 0x607A (relative to the position when bit 6 is set) at the profile
// velocity 0x6081, in auto setup (mode 254, -2 as the signed byte) a measurement run that
// completes after two seconds. Profile velocity (mode 3) runs at 0x60FF.

static const uint16_t STATUS_WORDS[] = {0x0250, 0x0231, 0x0233, 0x0237}; // by DriveState
static const uint16_t TARGET_REACHED = 1 << 10, AUTOSETUP_DONE = 1 << 12;

static int64_t mode(SimDevice &d) { return int8_t(d.od[key({0x6060, 0})].number); }

void DeviceHost::advance(SimDevice &d) {
    Drive &m = d.drive;
    auto now = std::chrono::steady_clock::now();
    double seconds = std::chrono::duration<double>(now - m.lastUpdate).count();
    m.lastUpdate = now;
    uint16_t status = STATUS_WORDS[m.state];
    if (m.state == OperationEnabled) {
        if (mode(d) == 1 && m.moving) {
            double speed = std::max<double>(std::abs(double(d.od[key({0x6081, 0})].number)), 1), step = speed * seconds;
            double left = m.target - m.position;
            m.moving = std::abs(left) > step;
            m.position = m.moving ? m.position + std::copysign(step, left) : m.target;
            m.velocity = m.moving ? std::copysign(speed, left) : 0;
        } else if (mode(d) == 3) {
            m.velocity = double(d.od[key({0x60FF, 0})].number);
            m.position += m.velocity * seconds;
        } else {
            m.velocity = 0;
            m.moving = false;
        }
        if (!m.moving) status |= TARGET_REACHED;
        if (mode(d) == -2 && m.autosetupStarted && now >= m.autosetupEnd) status |= AUTOSETUP_DONE;
    } else {
        m.velocity = 0;
        m.moving = m.autosetupStarted = false;
    }
    d.od[key({0x6041, 0})].number = status;
    d.od[key({0x6064, 0})].number = std::llround(m.position);
    d.od[key({0x606C, 0})].number = std::llround(m.velocity);
}

void DeviceHost::command(SimDevice &d, int64_t controlWord) {
    Drive &m = d.drive;
    advance(d);
    bool newSetPoint = (controlWord & 0x10) && !(m.controlWord & 0x10);
    m.controlWord = controlWord;
    if ((controlWord & 0x02) == 0 || (controlWord & 0x06) == 0x02) m.state = SwitchOnDisabled;
    else if ((controlWord & 0x07) == 0x06) m.state = ReadyToSwitchOn;
    else if ((controlWord & 0x0F) == 0x07 && m.state != SwitchOnDisabled) m.state = SwitchedOn;
    else if ((controlWord & 0x0F) == 0x0F && m.state != SwitchOnDisabled) m.state = OperationEnabled;
    if (m.state == OperationEnabled && newSetPoint && mode(d) == 1) {
        double target = double(d.od[key({0x607A, 0})].number);
        m.target = (controlWord & 0x40) ? m.position + target : target;
        m.moving = m.target != m.position;
    } else if (m.state == OperationEnabled && newSetPoint && mode(d) == -2) {
        m.autosetupStarted = true;
        m.autosetupEnd = std::chrono::steady_clock::now() + std::chrono::seconds(2);
    }
    advance(d);
}

// A reboot starts the device anew: the drive is back in "switch on disabled" with control word 0
// and no NanoJ program runs; a pending restore brings every writable object back to its default.
void DeviceHost::reboot(SimDevice &d) {
    if (d.restorePending) {
        for (const auto &entry : d.defaults) {
            if (!entry.second.readOnly) d.od[entry.first] = entry.second;
        }
    }
    d.restorePending = false;
    d.drive = Drive();
    d.od[key({0x6040, 0})].number = 0;
    d.od[key({0x2300, 0})].number = 0;
    d.od[key({0x2301, 0})].number = 0;
    advance(d);
}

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

// A firmware or bootloader file starts with a 256-byte ASCII header of "Key: value" lines
// (Content, Version, ProductCodes, HwGroups), as 010's BootloaderCommandsFactory reads it. Its
// version (e.g. "1.8.0") becomes the build id ("FIR-v" / "BL-v" and the version) and the version
// number (major << 16 | minor << 8 | patch).
void DeviceHost::takeIdentity(SimDevice &d, const std::vector<uint8_t> &data, int target) {
    std::string header(data.begin(), data.begin() + std::min<size_t>(data.size(), 256));
    header = header.substr(0, header.find('\0'));
    size_t start = 0;
    while (start < header.size()) {
        size_t end = std::min(header.find('\n', start), header.size());
        std::string line = header.substr(start, end - start);
        start = end + 1;
        size_t colon = line.find(':');
        if (colon == std::string::npos) continue;
        std::string name = line.substr(0, colon), value = line.substr(colon + 1);
        value.erase(0, value.find_first_not_of(" \r"));
        value.erase(value.find_last_not_of(" \r") + 1);
        if (name == "Version" && !value.empty()) {
            unsigned major = 0, minor = 0, patch = 0;
            sscanf(value.c_str(), "%u.%u.%u", &major, &minor, &patch);
            int64_t number = (int64_t(major) << 16) | ((minor & 0xFF) << 8) | (patch & 0xFF);
            if (target == UploadFirmware) {
                d.od[key({0x100A, 0})] = readOnly(text("FIR-v" + value));
                d.od[key({0x4042, 1})].number = number;
            } else {
                d.bootloaderBuildId = "BL-v" + value;
                d.bootloaderVersion = number;
            }
        }
    }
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
    // Taken in blocks; the progress is the share of the bytes taken, reported when it grows.
    const size_t block = 1024;
    for (size_t taken = 0, percent = 0; taken < data.size();) {
        taken = std::min(taken + block, data.size());
        if (taken * 100 / data.size() == percent) continue;
        percent = taken * 100 / data.size();
        if (!report(TransferProgress, int(percent))) return result;
    }
    {
        std::lock_guard<std::recursive_mutex> guard(lock);
        AddedDevice *dev = device(handle, result, true);
        if (dev == nullptr) return result;
        SimDevice &d = *dev->device;
        (target == UploadNanoJ ? d.nanoJ : target == UploadFirmware ? d.firmware : d.bootloader) = data;
        if (target != UploadNanoJ) {
            takeIdentity(d, data, target);
            reboot(d);
        }
    }
    if (target != UploadNanoJ && !report(TransferReboot, 100)) return result;
    report(TransferFinished, 100);
    return result;
}

// The sampler runs on its own thread: at each period it evaluates the triggers on the objects they
// name; once the start condition has held it reads the tracked objects as they are then and hands
// the samples on in batches through the notify callback (host lock released). A normal run ends
// after its duration (none when 0), a repetitive one starts again after each duration, a
// continuous one goes on; any run ends when its stop condition holds or it is stopped.
ResultVoid DeviceHost::startSampler(DeviceHandle handle, SamplerNotify *notify, int64_t applicationData) {
    ResultVoid result;
    std::unique_lock<std::recursive_mutex> guard(lock);
    AddedDevice *dev = device(handle, result, true);
    if (dev == nullptr) return result;
    if (dev->samplerState == SamplerUnconfigured) {
        result.fail(InvalidOperation, "The sampler is not configured");
        return result;
    }
    stopSampler(guard, *dev);
    dev->samples.clear();
    dev->samplerLastError = ResultVoid();
    dev->samplerState = SamplerRunning;
    dev->samplerRun = std::make_shared<SamplerRun>();
    std::thread(&DeviceHost::sample, this, handle.value, dev->samplerRun, notify, applicationData).detach();
    return result;
}

// The run whose thread this is (none on other threads).
static thread_local SamplerRun *currentRun = nullptr;

void DeviceHost::stopSampler(std::unique_lock<std::recursive_mutex> &guard, AddedDevice &dev) {
    std::shared_ptr<SamplerRun> run = dev.samplerRun;
    if (run == nullptr) return;
    run->stop = true;
    run->wake.notify_all();
    // From the sampler's own thread (a notify handler that stops it) there is nothing to wait for.
    if (run.get() != currentRun) run->wake.wait(guard, [&] { return run->done; });
}

// Whether a trigger's condition holds for its object's value now and at the period before.
static bool holds(const SamplerTrigger &trigger, int64_t now, int64_t before) {
    bool bit = (now >> (trigger.value & 63)) & 1, bitBefore = (before >> (trigger.value & 63)) & 1;
    int64_t value = int32_t(trigger.value);
    switch (trigger.condition) {
    case TC_TRUE: return true;
    case TC_SET: return bit;
    case TC_CLEAR: return !bit;
    case TC_RISING_EDGE: return bit && !bitBefore;
    case TC_FALLING_EDGE: return !bit && bitBefore;
    case TC_BIT_TOGGLE:
    case TC_ONE_EDGE:
    case TC_MULTI_EDGE: return bit != bitBefore;
    case TC_GREATER: return now > value;
    case TC_GREATER_OR_EQUAL: return now >= value;
    case TC_LESS: return now < value;
    case TC_LESS_OR_EQUAL: return now <= value;
    case TC_EQUAL: return now == value;
    case TC_NOT_EQUAL: return now != value;
    default: return false;
    }
}

void DeviceHost::sample(uint32_t handle, std::shared_ptr<SamplerRun> run, SamplerNotify *notify, int64_t applicationData) {
    std::unique_lock<std::recursive_mutex> guard(lock);
    currentRun = run.get();
    AddedDevice &dev = added.at(handle); // removeDevice stops the run before it erases the device
    const SamplerConfiguration config = dev.samplerConfig;
    uint32_t period = std::max<uint32_t>(config.periodMilliseconds, 1);
    uint32_t perRun = config.durationMilliseconds == 0 ? 0 : std::max<uint32_t>(config.durationMilliseconds / period, 1);
    uint32_t perBatch = std::max<uint32_t>(50 / period, 1);
    auto valueAt = [&](OdIndex at) {
        auto it = dev.device->od.find(key(at));
        return it == dev.device->od.end() ? 0 : it->second.number; // an object not there reads 0
    };
    auto start = std::chrono::steady_clock::now();
    SampleData fresh; // taken since the last notify
    int64_t startBefore = 0, stopBefore = 0;
    bool started = false;
    for (uint64_t tick = 0, n = 0;; tick++) {
        if (run->wake.wait_until(guard, start + std::chrono::milliseconds(tick * period), [&] { return run->stop; })) break;
        advance(*dev.device);
        int64_t startNow = valueAt(config.startTrigger.address), stopNow = valueAt(config.stopTrigger.address);
        if (tick == 0) startBefore = startNow, stopBefore = stopNow;
        bool startHolds = holds(config.startTrigger, startNow, startBefore), stopHolds = holds(config.stopTrigger, stopNow, stopBefore);
        startBefore = startNow;
        stopBefore = stopNow;
        if (!started && !startHolds) continue;
        started = true;
        if (config.mode == ModeRepetitive && perRun != 0 && n % perRun == 0) dev.samples.clear(); // keeps the latest pass
        fresh.iterationNumber = config.mode == ModeRepetitive && perRun != 0 ? n / perRun : 0;
        for (const OdIndex &at : config.trackedAddresses) fresh.sampledValues.push_back({valueAt(at), n * period});
        n++;
        bool passEnds = perRun != 0 && n % perRun == 0, ends = (config.mode == ModeNormal && passEnds) || stopHolds;
        if (!ends && !passEnds && n % perBatch != 0) continue;
        if (ends) dev.samplerState = SamplerCompleted;
        if (config.mode != ModeContinuous) dev.samples.push_back(fresh);
        std::vector<SampleData> handOn(1, fresh);
        fresh = SampleData();
        int state = dev.samplerState;
        guard.unlock();
        if (notify != nullptr) notify->notify(ResultVoid(), state, handOn, applicationData);
        guard.lock();
        if (ends) break;
    }
    if (dev.samplerState == SamplerRunning) dev.samplerState = SamplerCancelled;
    run->done = true;
    currentRun = nullptr;
    run->wake.notify_all();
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
