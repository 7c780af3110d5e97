// Stand-in for the device host library "nanolib_csharp" (not the real library).
// The real library drives motor controllers over CANopen, Modbus, USB, REST and EtherCAT; these
// machines have neither it nor the hardware. This file holds the plain data types that the
// exported entry points (exports.cpp) hand to the C# wrapper in namespace Nlc, and the simulated
// device host (device_host.cpp): a fixed list of bus hardware, one device per bus, an in-memory
// object dictionary per device, a plain CiA 402 drive behind it, connection state, a sampler and
// upload targets.
#pragma once

#include <chrono>
#include <condition_variable>
#include <cstdint>
#include <map>
#include <memory>
#include <mutex>
#include <string>
#include <vector>

namespace standin {

// Crosses by value between C# and C++: the C# structs Nlc.DeviceHandle and Nlc.OdIndex
// (sequential layout) must match these field for field.
struct DeviceHandle {
    uint32_t value;
};

struct OdIndex {
    uint16_t index;
    uint8_t subIndex;
};

// Error codes as the C# enum NlcErrorCode numbers them.
enum ErrorCode : int {
    Success = 0,
    GeneralError = 1,
    BusUnavailable = 100,
    CommunicationError = 200,
    ODDoesNotExist = 400,
    ODInvalidAccess = 401,
    ODTypeMismatch = 402,
    OperationAborted = 500,
    InvalidOperation = 601,
    InvalidArguments = 602,
    ResourceNotFound = 604,
};

// Values of the C# enums BusScanInfo, DataTransferInfo, SamplerState, SamplerMode.
enum ScanInfo { ScanStart = 0, ScanProgress = 1, ScanFoundDevice = 2, ScanFinished = 3 };
enum TransferInfo { TransferFileOpen = 0, TransferInit = 1, TransferProgress = 2, TransferReboot = 3, TransferFinished = 4 };
enum SamplerStateValue { SamplerUnconfigured = 0, SamplerConfigured, SamplerReady, SamplerRunning, SamplerCompleted, SamplerFailed, SamplerCancelled };
enum SamplerModeValue { ModeNormal = 0, ModeRepetitive, ModeContinuous };

struct Result {
    bool error = false;
    std::string message;
    int code = Success;
    uint32_t exCode = 0;
    virtual ~Result() = default;
    void fail(int errorCode, const std::string &text) {
        error = true;
        code = errorCode;
        message = text;
    }
};

template <class T> struct ResultOf : Result {
    T value{};
};

struct BusHardwareId {
    std::string busHardware, protocol, hardwareSpecifier, extraHardwareSpecifier, name;
    bool operator==(const BusHardwareId &o) const {
        return busHardware == o.busHardware && protocol == o.protocol && hardwareSpecifier == o.hardwareSpecifier &&
               extraHardwareSpecifier == o.extraHardwareSpecifier;
    }
    std::string toString() const { return name + " [" + busHardware + ", " + protocol + ", " + hardwareSpecifier + "]"; }
};

struct DeviceId {
    BusHardwareId busHardwareId;
    uint32_t deviceId = 0;
    std::string description;
    std::vector<uint8_t> extraId;
    std::string extraStringId;
    bool operator==(const DeviceId &o) const { return busHardwareId == o.busHardwareId && deviceId == o.deviceId; }
    std::string toString() const { return description + " (" + std::to_string(deviceId) + ") on " + busHardwareId.toString(); }
};

struct BusHardwareOptions {
    std::map<std::string, std::string> options;
};

struct ProfinetDevice {
    std::string deviceName, deviceVendor;
    uint8_t macAddress[6] = {0, 0, 0, 0, 0, 0};
    uint32_t ipAddress = 0, netMask = 0, defaultGateway = 0;
};

// Trigger conditions as the C# enum SamplerTriggerCondition numbers them: constant, on bit `value`
// of the object, or comparing the object with `value`.
enum TriggerCondition {
    TC_FALSE = 0x00, TC_TRUE = 0x01, TC_SET = 0x10, TC_CLEAR, TC_RISING_EDGE, TC_FALLING_EDGE, TC_BIT_TOGGLE,
    TC_GREATER, TC_GREATER_OR_EQUAL, TC_LESS, TC_LESS_OR_EQUAL, TC_EQUAL, TC_NOT_EQUAL, TC_ONE_EDGE, TC_MULTI_EDGE
};

struct SamplerTrigger {
    int condition = TC_FALSE;
    OdIndex address{0, 0};
    uint32_t value = 0;
};

struct SamplerConfiguration {
    int mode = ModeNormal;
    unsigned int usingSoftwareImplementation = 0;
    uint16_t periodMilliseconds = 1;
    uint32_t durationMilliseconds = 0; // none, unless set
    // Unless set, a run starts at once and no condition stops it.
    SamplerTrigger startTrigger{TC_TRUE, {0, 0}, 0}, stopTrigger;
    std::vector<OdIndex> trackedAddresses;
};

struct SampledValue {
    int64_t value = 0;
    uint64_t collectTimeMsec = 0;
};

struct SampleData {
    uint64_t iterationNumber = 0;
    std::vector<SampledValue> sampledValues;
};

using ResultVoid = ResultOf<char>;
using ResultInt = ResultOf<int64_t>;
using ResultString = ResultOf<std::string>;
using ResultArrayByte = ResultOf<std::vector<uint8_t>>;
using ResultBusHwIds = ResultOf<std::vector<BusHardwareId>>;
using ResultDeviceId = ResultOf<DeviceId>;
using ResultDeviceIds = ResultOf<std::vector<DeviceId>>;
using ResultDeviceHandle = ResultOf<DeviceHandle>;
using ResultConnectionState = ResultOf<int>;
using ResultProfinetDevices = ResultOf<std::vector<ProfinetDevice>>;
using ResultSamplerState = ResultOf<int>;
using ResultSampleDataArray = ResultOf<std::vector<SampleData>>;

// Callbacks the C# side derives from (SWIG directors): the C# override is reached through the
// delegate stored by *_director_connect; without one the base behaviour (no error) applies.
struct NlcScanBusCallback {
    using Delegate = void *(*)(int info, void *devicesFound, int data);
    Delegate delegate0 = nullptr;
    virtual ~NlcScanBusCallback() = default;
    ResultVoid callback(int info, const std::vector<DeviceId> &devicesFound, int data);
};

struct NlcDataTransferCallback {
    using Delegate = void *(*)(int info, int data);
    Delegate delegate0 = nullptr;
    virtual ~NlcDataTransferCallback() = default;
    ResultVoid callback(int info, int data);
};

struct SamplerNotify {
    using Delegate = void (*)(void *lastError, int samplerState, void *sampleDatas, int64_t applicationData);
    Delegate delegate0 = nullptr;
    virtual ~SamplerNotify() = default;
    void notify(const ResultVoid &lastError, int samplerState, const std::vector<SampleData> &sampleDatas, int64_t applicationData);
};

// One value of a simulated object dictionary.
struct OdValue {
    bool isNumber = true;
    int64_t number = 0;
    uint32_t bitLength = 32;
    std::vector<uint8_t> bytes; // string and byte objects
    bool readOnly = false;      // written only by the device itself
};

// CiA 402 states of the drive (status word patterns in device_host.cpp).
enum DriveState { SwitchOnDisabled, ReadyToSwitchOn, SwitchedOn, OperationEnabled };

// The drive of a simulated device: its state follows the control word (0x6040) and shows in the
// status word (0x6041); while operation is enabled, position and velocity move towards their
// targets as time passes.
struct Drive {
    int state = SwitchOnDisabled;
    int64_t controlWord = 0;
    double position = 0, velocity = 0, target = 0;
    bool moving = false;
    bool autosetupStarted = false;
    std::chrono::steady_clock::time_point lastUpdate = std::chrono::steady_clock::now(), autosetupEnd;
};

// A simulated device: what was written is what is read back, except what the drive sets.
struct SimDevice {
    DeviceId id;
    std::map<uint32_t, OdValue> od; // key: index << 8 | subIndex
    std::map<uint32_t, OdValue> defaults; // the table's values, which a restore brings back
    bool restorePending = false;          // restore "All" (0x1011:01) done, taking effect at the next reboot
    Drive drive;
    std::vector<uint8_t> firmware, bootloader, nanoJ;
    // Bootloader identity; an uploaded file's header sets it (and the firmware's 0x100A and 0x4042:01).
    std::string bootloaderBuildId = "BL-STANDIN-0001";
    int64_t bootloaderVersion = 0x00010000; // 1.0.0 as major << 16 | minor << 8 | patch, like 0x4042:01
};

// One run of a device's sampler, on its own thread; stop waits until the thread is done.
struct SamplerRun {
    bool stop = false, done = false;
    std::condition_variable_any wake;
};

struct AddedDevice {
    DeviceId id;
    SimDevice *device = nullptr; // null when no simulated device answers at that id
    bool connected = false;
    std::string busState;
    // sampler of this device
    SamplerConfiguration samplerConfig;
    int samplerState = SamplerUnconfigured;
    std::vector<SampleData> samples;
    ResultVoid samplerLastError;
    std::shared_ptr<SamplerRun> samplerRun;
};

// The simulated host: fixed bus hardware, one device on each, the added devices by handle.
class DeviceHost {
public:
    static DeviceHost &instance();

    std::recursive_mutex lock;
    int logLevel = 6;
    std::vector<BusHardwareId> busHardware;
    std::vector<bool> busOpen;
    std::vector<std::string> busState;
    std::vector<SimDevice> devices; // devices[i] sits on busHardware[i]
    std::map<uint32_t, AddedDevice> added;
    uint32_t nextHandle = 1;
    ProfinetDevice profinetDevice;

    int busIndex(const BusHardwareId &id) const;
    SimDevice *findDevice(const BusHardwareId &bus, uint32_t deviceId);
    // The added device behind a handle; sets the error on result when there is none or,
    // with needConnected, when it is not connected.
    AddedDevice *device(DeviceHandle handle, Result &result, bool needConnected);

    void read(AddedDevice &dev, OdIndex at, Result &result, OdValue &out);
    // Refuses objects never there and read-only ones, as a device does.
    void write(AddedDevice &dev, OdIndex at, const OdValue &value, Result &result);
    // Takes the bytes of an upload and reports its progress to the end.
    ResultVoid upload(DeviceHandle handle, const std::vector<uint8_t> &data, NlcDataTransferCallback *callback, int target);
    ResultDeviceIds scan(const BusHardwareId &bus, NlcScanBusCallback *callback);
    ResultVoid startSampler(DeviceHandle handle, SamplerNotify *notify, int64_t applicationData);
    // Ends a running sampler and waits for its thread (the host lock must be held once).
    void stopSampler(std::unique_lock<std::recursive_mutex> &guard, AddedDevice &dev);

private:
    DeviceHost();
    void advance(SimDevice &d);
    void command(SimDevice &d, int64_t controlWord);
    void reboot(SimDevice &d);
    void takeIdentity(SimDevice &d, const std::vector<uint8_t> &data, int target);
    void sample(uint32_t handle, std::shared_ptr<SamplerRun> run, SamplerNotify *notify, int64_t applicationData);
};

enum UploadTarget { UploadFirmware, UploadBootloader, UploadNanoJ };

// Constant strings of the wrapper (Nanolib.BUS_HARDWARE_ID_* and friends).
extern const char *const BUS_HARDWARE_ID_PROTOCOL_CANOPEN;
extern const char *const BUS_HARDWARE_ID_IXXAT;
extern const char *const BUS_HARDWARE_ID_ZK_USB_CAN;
extern const char *const BUS_HARDWARE_ID_PEAK;
extern const char *const BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU;
extern const char *const BUS_HARDWARE_ID_SERIAL_PORT;
extern const char *const BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP;
extern const char *const BUS_HARDWARE_ID_PROTOCOL_MSC;
extern const char *const BUS_HARDWARE_ID_LANBENIA_VCP;
extern const char *const BUS_HARDWARE_ID_USB_BUS;
extern const char *const BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP;
extern const char *const BUS_HARDWARE_ID_NETWORK;
extern const char *const BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API;
extern const char *const BUS_HARDWARE_ID_PROTOCOL_ETHERCAT;
extern const int LANBENIA_VENDOR_ID;

} // namespace standin
