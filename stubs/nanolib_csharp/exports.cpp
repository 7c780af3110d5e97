// Stand-in for the device host library "nanolib_csharp" (not the real library): the entry points
// that the C# wrapper (lanbenia.services.nanolib/src/Nlc, NanolibPINVOKE) calls, following the SWIG C# conventions
// its declarations imply:
// - every entry point is extern "C" and named CSharp__Nlc_<name>___;
// - a returned string is made by the C# string callback registered through
//   SWIGRegisterStringCallback_nanolib_csharp (the marshaller frees it);
// - new_X returns a heap object the C# side owns and frees with delete_X; a method that returns
//   an object returns a fresh copy, a member-variable getter (X_member_get) a pointer into X;
// - C# classes that override a callback (NlcScanBusCallback, NlcDataTransferCallback,
//   SamplerNotify) connect a delegate with X_director_connect, which C++ then calls;
// - errors of wrapper-level misuse become pending C# exceptions through the registered exception
//   callbacks; device errors are Result objects.
// Only the entry points the wrapper's classes call are here.
#include "device_host.h"

#include <algorithm>
#include <cstdlib>
#include <cstring>
#include <functional>
#include <thread>

using namespace standin;

#define EXPORT extern "C" __attribute__((visibility("default")))
#define EP(name) CSharp__Nlc_##name##___

// ---- SWIG runtime: string and exception callbacks ---------------------------------------------

typedef char *(*StringCallback)(const char *);
typedef char *(*WStringCallback)(const void *);
typedef void (*ExceptionCallback)(const char *);
typedef void (*ExceptionArgumentCallback)(const char *, const char *);

static StringCallback stringCallback = nullptr;
static WStringCallback wstringCallback = nullptr;
enum { ExApplication, ExArithmetic, ExDivideByZero, ExIndexOutOfRange, ExInvalidCast, ExInvalidOperation, ExIO, ExNullReference, ExOutOfMemory, ExOverflow, ExSystem, ExCount };
static ExceptionCallback exceptionCallbacks[ExCount] = {};
static ExceptionArgumentCallback argumentCallbacks[3] = {};

EXPORT void SWIGRegisterStringCallback_nanolib_csharp(StringCallback callback) { stringCallback = callback; }
EXPORT void SWIGRegisterWStringCallback_nanolib_csharp(WStringCallback callback) { wstringCallback = callback; }

EXPORT void SWIGRegisterExceptionCallbacks_nanolib_csharp(ExceptionCallback application, ExceptionCallback arithmetic, ExceptionCallback divideByZero,
                                                          ExceptionCallback indexOutOfRange, ExceptionCallback invalidCast, ExceptionCallback invalidOperation,
                                                          ExceptionCallback io, ExceptionCallback nullReference, ExceptionCallback outOfMemory,
                                                          ExceptionCallback overflow, ExceptionCallback system) {
    ExceptionCallback all[ExCount] = {application, arithmetic, divideByZero, indexOutOfRange, invalidCast, invalidOperation, io, nullReference, outOfMemory, overflow, system};
    std::copy(all, all + ExCount, exceptionCallbacks);
}

// The argument callbacks are only kept, never called.
EXPORT void SWIGRegisterExceptionArgumentCallbacks_nanolib_csharp(ExceptionArgumentCallback argument, ExceptionArgumentCallback argumentNull,
                                                                  ExceptionArgumentCallback argumentOutOfRange) {
    argumentCallbacks[0] = argument;
    argumentCallbacks[1] = argumentNull;
    argumentCallbacks[2] = argumentOutOfRange;
}

// Sets a pending C# exception; the wrapper throws it when the call returns.
static void pending(int kind, const char *message) {
    if (exceptionCallbacks[kind] != nullptr) exceptionCallbacks[kind](message);
}

static char *str(const std::string &s) {
    if (stringCallback != nullptr) return stringCallback(s.c_str());
    return strdup(s.c_str()); // CoTaskMemFree is free() off Windows
}

static std::string arg(const char *s) { return s == nullptr ? std::string() : std::string(s); }

template <class T> static T *self(void *p) {
    if (p == nullptr) pending(ExNullReference, "Attempt to use a null native object");
    return static_cast<T *>(p);
}

// ---- log lines ------------------------------------------------------------------------------------
// The host reports what it does (bus hardware opened and closed, scans, devices added, connected,
// disconnected and removed, refused reads and writes) as log lines of the module of the bus
// hardware concerned (the list of bus hardware is the core's). A line reaches the logging callback
// when its module is the one the callback was set for and its level is at or above the logging level.

// NlcLoggingCallback: the C# override is reached through the delegate.
struct NlcLoggingCallback {
    using Delegate = void (*)(const char *payload, const char *formatted, const char *loggerName, unsigned int level, uint64_t timeSinceEpoch, uint64_t threadId);
    Delegate delegate0 = nullptr;
};

// Values of the C# enums LogModule and LogLevel.
enum { ModuleCore, ModuleCANopen, ModuleModbus, ModuleEtherCAT, ModuleRest, ModuleUSB };
enum { LevelTrace, LevelDebug, LevelInfo, LevelWarning, LevelError, LevelCritical };
static const char *const MODULE_NAMES[] = {"nanolib.core", "nanolib.canopen", "nanolib.modbus", "nanolib.ethercat", "nanolib.rest", "nanolib.usb"};
static const char *const LEVEL_NAMES[] = {"trace", "debug", "info", "warning", "error", "critical"};

struct LogLine {
    std::string payload, formatted;
    int module, level;
    uint64_t time, thread;
};

// Guarded by the host lock.
static NlcLoggingCallback *loggingCallback = nullptr;
static int loggingModule = ModuleCore;
static std::vector<LogLine> pendingLines;
static thread_local int hostCalls = 0;

// Counts the entry points running on this thread; when the outermost one returns, after the host
// lock is released, the lines written meanwhile go to the callback (so its handler may call back in).
struct LogLines {
    LogLines() { hostCalls++; }
    ~LogLines() {
        if (--hostCalls > 0) return;
        std::vector<LogLine> lines;
        NlcLoggingCallback *callback;
        {
            std::lock_guard<std::recursive_mutex> guard(DeviceHost::instance().lock);
            lines.swap(pendingLines);
            callback = loggingCallback;
        }
        if (callback == nullptr || callback->delegate0 == nullptr) return;
        for (const LogLine &l : lines) callback->delegate0(l.payload.c_str(), l.formatted.c_str(), MODULE_NAMES[l.module], unsigned(l.level), l.time, l.thread);
    }
};

#define HOST                                              \
    LogLines logLines;                                    \
    DeviceHost &host = DeviceHost::instance();            \
    std::lock_guard<std::recursive_mutex> guard(host.lock)

static int moduleOf(const BusHardwareId &bus) {
    if (bus.protocol == BUS_HARDWARE_ID_PROTOCOL_CANOPEN) return ModuleCANopen;
    if (bus.protocol == BUS_HARDWARE_ID_PROTOCOL_ETHERCAT) return ModuleEtherCAT;
    if (bus.protocol == BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API) return ModuleRest;
    if (bus.protocol == BUS_HARDWARE_ID_PROTOCOL_MSC) return ModuleUSB;
    return ModuleModbus; // RTU, TCP and the USB serial port (VCP)
}

// Writes a log line (host lock held).
static void logLine(DeviceHost &host, int module, int level, const std::string &text) {
    if (loggingCallback == nullptr || module != loggingModule || level < host.logLevel) return;
    auto now = std::chrono::system_clock::now().time_since_epoch();
    uint64_t time = uint64_t(std::chrono::duration_cast<std::chrono::milliseconds>(now).count());
    std::string formatted = std::string("[") + MODULE_NAMES[module] + "] [" + LEVEL_NAMES[level] + "] " + text;
    pendingLines.push_back({text, formatted, module, level, time, uint64_t(std::hash<std::thread::id>()(std::this_thread::get_id()))});
}

// A refused read or write: the object, the device and the error.
static void logRefused(DeviceHost &host, DeviceHandle handle, const char *what, OdIndex at, const Result &r) {
    auto it = host.added.find(handle.value);
    char text[96];
    snprintf(text, sizeof text, "%s 0x%04X:%02X refused (error %d, abort code 0x%08X): ", what, at.index, at.subIndex, r.code, r.exCode);
    logLine(host, it == host.added.end() ? ModuleCore : moduleOf(it->second.id.busHardwareId), LevelError,
        text + r.message + (it == host.added.end() ? "" : " [" + it->second.id.toString() + "]"));
}

// ---- constants ----------------------------------------------------------------------------------

#define STRING_CONSTANT(name) \
    EXPORT char *EP(name##_get)() { return str(name); }
STRING_CONSTANT(BUS_HARDWARE_ID_PROTOCOL_CANOPEN)
STRING_CONSTANT(BUS_HARDWARE_ID_IXXAT)
STRING_CONSTANT(BUS_HARDWARE_ID_ZK_USB_CAN)
STRING_CONSTANT(BUS_HARDWARE_ID_PEAK)
STRING_CONSTANT(BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU)
STRING_CONSTANT(BUS_HARDWARE_ID_SERIAL_PORT)
STRING_CONSTANT(BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP)
STRING_CONSTANT(BUS_HARDWARE_ID_PROTOCOL_MSC)
STRING_CONSTANT(BUS_HARDWARE_ID_LANBENIA_VCP)
STRING_CONSTANT(BUS_HARDWARE_ID_USB_BUS)
STRING_CONSTANT(BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP)
STRING_CONSTANT(BUS_HARDWARE_ID_NETWORK)
STRING_CONSTANT(BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API)
STRING_CONSTANT(BUS_HARDWARE_ID_PROTOCOL_ETHERCAT)

EXPORT int EP(LANBENIA_VENDOR_ID_get)() { return LANBENIA_VENDOR_ID; }
// Log levels as the C# enum LogLevel numbers them.
EXPORT int EP(LOG_LEVEL_TRACE_get)() { return 0; }
EXPORT int EP(LOG_LEVEL_DEBUG_get)() { return 1; }
EXPORT int EP(LOG_LEVEL_INFO_get)() { return 2; }
EXPORT int EP(LOG_LEVEL_WARN_get)() { return 3; }
EXPORT int EP(LOG_LEVEL_ERROR_get)() { return 4; }
EXPORT int EP(LOG_LEVEL_CRITICAL_get)() { return 5; }
EXPORT int EP(LOG_LEVEL_OFF_get)() { return 6; }

#define PCAN(n) \
    EXPORT uint16_t EP(PCAN_USBBUS##n##_get)() { return uint16_t(0x50 + n); }
PCAN(1) PCAN(2) PCAN(3) PCAN(4) PCAN(5) PCAN(6) PCAN(7) PCAN(8) PCAN(9) PCAN(10) PCAN(11) PCAN(12) PCAN(13) PCAN(14) PCAN(15) PCAN(16)

// ---- Result objects ---------------------------------------------------------------------------

EXPORT void EP(delete_Result)(void *p) { delete static_cast<Result *>(p); }
EXPORT unsigned int EP(Result_hasError)(void *p) { return self<Result>(p)->error; }
EXPORT char *EP(Result_getError)(void *p) { return str(self<Result>(p)->message); }
EXPORT int EP(Result_getErrorCode)(void *p) { return self<Result>(p)->code; }
EXPORT unsigned int EP(Result_getExErrorCode)(void *p) { return self<Result>(p)->exCode; }

#define RESULT_COMMON(R)                                                                              \
    EXPORT void *EP(R##_SWIGUpcast)(void *p) { return static_cast<Result *>(static_cast<R *>(p)); } \
    EXPORT void EP(delete_##R)(void *p) { delete static_cast<R *>(p); }
// Results holding an object: getResult returns a fresh copy the wrapper owns.
#define RESULT_OF_OBJECT(R, V) \
    RESULT_COMMON(R)           \
    EXPORT void *EP(R##_getResult)(void *p) { return new V(self<R>(p)->value); }

RESULT_COMMON(ResultVoid)
EXPORT void *EP(new_ResultVoid__SWIG_0)() { return new ResultVoid(); }
EXPORT void *EP(new_ResultVoid__SWIG_1)(const char *text) {
    auto *r = new ResultVoid();
    r->fail(GeneralError, arg(text));
    return r;
}
RESULT_COMMON(ResultInt)
EXPORT int64_t EP(ResultInt_getResult)(void *p) { return self<ResultInt>(p)->value; }
RESULT_COMMON(ResultString)
EXPORT char *EP(ResultString_getResult)(void *p) { return str(self<ResultString>(p)->value); }
RESULT_COMMON(ResultDeviceHandle)
EXPORT DeviceHandle EP(ResultDeviceHandle_getResult)(void *p) { return self<ResultDeviceHandle>(p)->value; }
RESULT_COMMON(ResultConnectionState)
EXPORT int EP(ResultConnectionState_getResult)(void *p) { return self<ResultConnectionState>(p)->value; }
RESULT_COMMON(ResultSamplerState)
EXPORT int EP(ResultSamplerState_getResult)(void *p) { return self<ResultSamplerState>(p)->value; }
RESULT_OF_OBJECT(ResultArrayByte, std::vector<uint8_t>)
RESULT_OF_OBJECT(ResultBusHwIds, std::vector<BusHardwareId>)
RESULT_OF_OBJECT(ResultDeviceId, DeviceId)
RESULT_OF_OBJECT(ResultDeviceIds, std::vector<DeviceId>)
RESULT_OF_OBJECT(ResultProfinetDevices, std::vector<ProfinetDevice>)
RESULT_OF_OBJECT(ResultSampleDataArray, std::vector<SampleData>)

// ---- BusHardwareId, BusHardwareOptions, DeviceId ------------------------------------------------

EXPORT void *EP(new_BusHardwareId__SWIG_2)(void *p) { return new BusHardwareId(*self<BusHardwareId>(p)); }
EXPORT void EP(delete_BusHardwareId)(void *p) { delete static_cast<BusHardwareId *>(p); }
EXPORT char *EP(BusHardwareId_getBusHardware)(void *p) { return str(self<BusHardwareId>(p)->busHardware); }
EXPORT char *EP(BusHardwareId_getProtocol)(void *p) { return str(self<BusHardwareId>(p)->protocol); }
EXPORT char *EP(BusHardwareId_getName)(void *p) { return str(self<BusHardwareId>(p)->name); }

EXPORT void *EP(new_BusHardwareOptions__SWIG_0)() { return new BusHardwareOptions(); }
EXPORT void EP(delete_BusHardwareOptions)(void *p) { delete static_cast<BusHardwareOptions *>(p); }
EXPORT void EP(BusHardwareOptions_addOption)(void *p, const char *key, const char *value) { self<BusHardwareOptions>(p)->options[arg(key)] = arg(value); }
EXPORT void *EP(BusHardwareOptions_getOptions)(void *p) { return new std::map<std::string, std::string>(self<BusHardwareOptions>(p)->options); }

EXPORT void *EP(new_DeviceId__SWIG_0)(void *bus, unsigned int deviceId, const char *description) {
    auto *d = new DeviceId();
    d->busHardwareId = *self<BusHardwareId>(bus);
    d->deviceId = deviceId;
    d->description = arg(description);
    return d;
}
EXPORT void *EP(new_DeviceId__SWIG_1)(void *bus, unsigned int deviceId, const char *description, void *extraId, const char *extraStringId) {
    auto *d = static_cast<DeviceId *>(EP(new_DeviceId__SWIG_0)(bus, deviceId, description));
    d->extraId = *self<std::vector<uint8_t>>(extraId);
    d->extraStringId = arg(extraStringId);
    return d;
}
EXPORT void *EP(new_DeviceId__SWIG_2)(void *p) { return new DeviceId(*self<DeviceId>(p)); }
EXPORT void EP(delete_DeviceId)(void *p) { delete static_cast<DeviceId *>(p); }
EXPORT void *EP(DeviceId_getBusHardwareId)(void *p) { return new BusHardwareId(self<DeviceId>(p)->busHardwareId); }
EXPORT unsigned int EP(DeviceId_getDeviceId)(void *p) { return self<DeviceId>(p)->deviceId; }
EXPORT char *EP(DeviceId_getDescription)(void *p) { return str(self<DeviceId>(p)->description); }
EXPORT void *EP(DeviceId_getExtraId)(void *p) { return new std::vector<uint8_t>(self<DeviceId>(p)->extraId); }
EXPORT char *EP(DeviceId_getExtraStringId)(void *p) { return str(self<DeviceId>(p)->extraStringId); }
EXPORT char *EP(DeviceId_toString)(void *p) { return str(self<DeviceId>(p)->toString()); }

// ---- default bus hardware options and state names -------------------------------------------------
// Plain structs of constant strings; X_member_get of a nested struct returns a pointer into X.

struct CanBaudRate {
    std::string BAUD_RATE_1000K = "1000k", BAUD_RATE_500K = "500k", BAUD_RATE_250K = "250k", BAUD_RATE_125K = "125k", BAUD_RATE_50K = "50k",
                BAUD_RATE_20K = "20k", BAUD_RATE_10K = "10k";
};
struct IxxatAdapterBusNumber {
    std::string BUS_NUMBER_0_DEFAULT = "0";
};
struct Ixxat {
    std::string ADAPTER_BUS_NUMBER_OPTIONS_NAME = "adapter bus number";
    IxxatAdapterBusNumber adapterBusNumber;
};
struct PeakAdapterBusNumber {
    std::string BUS_NUMBER_1_DEFAULT = "1", BUS_NUMBER_2 = "2", BUS_NUMBER_3 = "3", BUS_NUMBER_4 = "4", BUS_NUMBER_5 = "5", BUS_NUMBER_6 = "6",
                BUS_NUMBER_7 = "7", BUS_NUMBER_8 = "8", BUS_NUMBER_9 = "9", BUS_NUMBER_10 = "10", BUS_NUMBER_11 = "11", BUS_NUMBER_12 = "12",
                BUS_NUMBER_13 = "13", BUS_NUMBER_14 = "14", BUS_NUMBER_15 = "15", BUS_NUMBER_16 = "16";
};
struct Peak {
    std::string ADAPTER_BUS_NUMBER_OPTIONS_NAME = "adapter bus number";
    PeakAdapterBusNumber adapterBusNumber;
};
struct CanBus {
    std::string BAUD_RATE_OPTIONS_NAME = "can adapter baud rate";
    CanBaudRate baudRate;
    Ixxat ixxat;
    Peak peak;
};
struct SerialBaudRate {
    std::string BAUD_RATE_7200 = "7200", BAUD_RATE_9600 = "9600", BAUD_RATE_14400 = "14400", BAUD_RATE_19200 = "19200", BAUD_RATE_38400 = "38400",
                BAUD_RATE_56000 = "56000", BAUD_RATE_57600 = "57600", BAUD_RATE_115200 = "115200", BAUD_RATE_128000 = "128000", BAUD_RATE_256000 = "256000";
};
struct SerialParity {
    std::string NONE = "none", ODD = "odd", EVEN = "even";
};
// A named option with its default (BusHwOption<unsigned int>); the C# side only passes it on.
struct BusHwOptionUInt {
    std::string name;
    uint32_t value;
};
struct ModbusSerialTimeoutOptions {
    std::string NOMINAL_TIMEOUT_OPTION_NAME = "modbus rtu nominal timeout", MINIMUM_TIMEOUT_OPTION_NAME = "modbus rtu minimum timeout";
    uint32_t DEFAULT_NOMINAL_TIMEOUT = 500, DEFAULT_MINIMUM_TIMEOUT = 50;
    BusHwOptionUInt nominalTimeout{NOMINAL_TIMEOUT_OPTION_NAME, DEFAULT_NOMINAL_TIMEOUT}, minimumTimeout{MINIMUM_TIMEOUT_OPTION_NAME, DEFAULT_MINIMUM_TIMEOUT};
};
struct ModbusSerialRetryOptions {};
struct ModbusSerialBus {
    std::string BAUD_RATE_OPTIONS_NAME = "serial baud rate";
    SerialBaudRate baudRate;
    std::string PARITY_OPTIONS_NAME = "serial parity";
    SerialParity parity;
    ModbusSerialTimeoutOptions timeoutOptions;
    ModbusSerialRetryOptions retryOptions;
};
struct ModbusTcpTimeoutOptions {
    std::string TCP_TIMEOUT_OPTION_NAME = "modbus tcp timeout", UDP_TIMEOUT_OPTION_NAME = "modbus udp timeout";
    uint32_t DEFAULT_TCP_TIMEOUT = 1000, DEFAULT_UDP_TIMEOUT = 1000;
    BusHwOptionUInt tcpTimeout{TCP_TIMEOUT_OPTION_NAME, DEFAULT_TCP_TIMEOUT}, udpTimeout{UDP_TIMEOUT_OPTION_NAME, DEFAULT_UDP_TIMEOUT};
};
struct ModbusTcpRetryOptions {
    std::string TCP_MAX_RETRIES_OPTION_NAME = "modbus tcp max retries";
    uint32_t DEFAULT_TCP_MAX_RETRIES = 3;
    BusHwOptionUInt tcpMaxRetries{TCP_MAX_RETRIES_OPTION_NAME, DEFAULT_TCP_MAX_RETRIES};
};
struct ModbusTcpBus {
    ModbusTcpTimeoutOptions timeoutOptions;
    ModbusTcpRetryOptions retryOptions;
};
struct ProfinetDcpTimeoutOptions {
    std::string SCAN_TIMEOUT_OPTION_NAME = "profinet dcp scan timeout", RESPONSE_TIMEOUT_OPTION_NAME = "profinet dcp response timeout";
    uint32_t DEFAULT_SCAN_TIMEOUT_MSEC = 2000, DEFAULT_RESPONSE_TIMEOUT_MSEC = 1000;
    BusHwOptionUInt scanTimeout{SCAN_TIMEOUT_OPTION_NAME, DEFAULT_SCAN_TIMEOUT_MSEC}, responseTimeout{RESPONSE_TIMEOUT_OPTION_NAME, DEFAULT_RESPONSE_TIMEOUT_MSEC};
};
struct ProfinetDcpRetryOptions {};
struct ProfinetDcpBus {
    ProfinetDcpTimeoutOptions timeoutOptions;
    ProfinetDcpRetryOptions retryOptions;
};
struct BusHwOptionsDefault {
    CanBus canBus;
    ModbusSerialBus modbusSerialBus;
};
// The wrapper reads no member of these state tables, it only holds them; of the NMT services it
// reads the names it sends to the bus.
struct CanOpenNmtState {};
struct CanOpenNmtService {
    std::string START = "START", PRE_OPERATIONAL = "PRE_OPERATIONAL";
};
struct EtherCATState {};

#define STRUCT_LIFE(T) \
    EXPORT void *EP(new_##T)() { return new T(); } \
    EXPORT void EP(delete_##T)(void *p) { delete static_cast<T *>(p); }
#define STRING_MEMBER(T, m) \
    EXPORT char *EP(T##_##m##_get)(void *p) { return str(self<T>(p)->m); }
#define UINT_MEMBER(T, m) \
    EXPORT unsigned int EP(T##_##m##_get)(void *p) { return self<T>(p)->m; }
#define STRUCT_MEMBER(T, m) \
    EXPORT void *EP(T##_##m##_get)(void *p) { return &self<T>(p)->m; }

STRUCT_LIFE(CanBaudRate)
STRING_MEMBER(CanBaudRate, BAUD_RATE_1000K) STRING_MEMBER(CanBaudRate, BAUD_RATE_500K) STRING_MEMBER(CanBaudRate, BAUD_RATE_250K)
STRING_MEMBER(CanBaudRate, BAUD_RATE_125K) STRING_MEMBER(CanBaudRate, BAUD_RATE_50K) STRING_MEMBER(CanBaudRate, BAUD_RATE_20K)
STRING_MEMBER(CanBaudRate, BAUD_RATE_10K)
STRUCT_LIFE(IxxatAdapterBusNumber)
STRING_MEMBER(IxxatAdapterBusNumber, BUS_NUMBER_0_DEFAULT)
STRUCT_LIFE(Ixxat)
STRING_MEMBER(Ixxat, ADAPTER_BUS_NUMBER_OPTIONS_NAME) STRUCT_MEMBER(Ixxat, adapterBusNumber)
STRUCT_LIFE(PeakAdapterBusNumber)
STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_1_DEFAULT) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_2) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_3)
STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_4) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_5) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_6)
STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_7) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_8) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_9)
STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_10) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_11) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_12)
STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_13) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_14) STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_15)
STRING_MEMBER(PeakAdapterBusNumber, BUS_NUMBER_16)
STRUCT_LIFE(Peak)
STRING_MEMBER(Peak, ADAPTER_BUS_NUMBER_OPTIONS_NAME) STRUCT_MEMBER(Peak, adapterBusNumber)
STRUCT_LIFE(CanBus)
STRING_MEMBER(CanBus, BAUD_RATE_OPTIONS_NAME) STRUCT_MEMBER(CanBus, baudRate) STRUCT_MEMBER(CanBus, ixxat) STRUCT_MEMBER(CanBus, peak)
STRUCT_LIFE(SerialBaudRate)
STRING_MEMBER(SerialBaudRate, BAUD_RATE_7200) STRING_MEMBER(SerialBaudRate, BAUD_RATE_9600) STRING_MEMBER(SerialBaudRate, BAUD_RATE_14400)
STRING_MEMBER(SerialBaudRate, BAUD_RATE_19200) STRING_MEMBER(SerialBaudRate, BAUD_RATE_38400) STRING_MEMBER(SerialBaudRate, BAUD_RATE_56000)
STRING_MEMBER(SerialBaudRate, BAUD_RATE_57600) STRING_MEMBER(SerialBaudRate, BAUD_RATE_115200) STRING_MEMBER(SerialBaudRate, BAUD_RATE_128000)
STRING_MEMBER(SerialBaudRate, BAUD_RATE_256000)
STRUCT_LIFE(SerialParity)
STRING_MEMBER(SerialParity, NONE) STRING_MEMBER(SerialParity, ODD) STRING_MEMBER(SerialParity, EVEN)
STRUCT_LIFE(ModbusSerialTimeoutOptions)
STRING_MEMBER(ModbusSerialTimeoutOptions, NOMINAL_TIMEOUT_OPTION_NAME) UINT_MEMBER(ModbusSerialTimeoutOptions, DEFAULT_NOMINAL_TIMEOUT)
STRUCT_MEMBER(ModbusSerialTimeoutOptions, nominalTimeout) STRING_MEMBER(ModbusSerialTimeoutOptions, MINIMUM_TIMEOUT_OPTION_NAME)
UINT_MEMBER(ModbusSerialTimeoutOptions, DEFAULT_MINIMUM_TIMEOUT) STRUCT_MEMBER(ModbusSerialTimeoutOptions, minimumTimeout)
STRUCT_LIFE(ModbusSerialRetryOptions)
STRUCT_LIFE(ModbusSerialBus)
STRING_MEMBER(ModbusSerialBus, BAUD_RATE_OPTIONS_NAME) STRUCT_MEMBER(ModbusSerialBus, baudRate)
STRING_MEMBER(ModbusSerialBus, PARITY_OPTIONS_NAME) STRUCT_MEMBER(ModbusSerialBus, parity)
STRUCT_MEMBER(ModbusSerialBus, timeoutOptions) STRUCT_MEMBER(ModbusSerialBus, retryOptions)
STRUCT_LIFE(ModbusTcpTimeoutOptions)
STRING_MEMBER(ModbusTcpTimeoutOptions, TCP_TIMEOUT_OPTION_NAME) UINT_MEMBER(ModbusTcpTimeoutOptions, DEFAULT_TCP_TIMEOUT) STRUCT_MEMBER(ModbusTcpTimeoutOptions, tcpTimeout)
STRING_MEMBER(ModbusTcpTimeoutOptions, UDP_TIMEOUT_OPTION_NAME) UINT_MEMBER(ModbusTcpTimeoutOptions, DEFAULT_UDP_TIMEOUT) STRUCT_MEMBER(ModbusTcpTimeoutOptions, udpTimeout)
STRUCT_LIFE(ModbusTcpRetryOptions)
STRING_MEMBER(ModbusTcpRetryOptions, TCP_MAX_RETRIES_OPTION_NAME) UINT_MEMBER(ModbusTcpRetryOptions, DEFAULT_TCP_MAX_RETRIES)
STRUCT_MEMBER(ModbusTcpRetryOptions, tcpMaxRetries)
STRUCT_LIFE(ModbusTcpBus)
STRUCT_MEMBER(ModbusTcpBus, timeoutOptions) STRUCT_MEMBER(ModbusTcpBus, retryOptions)
STRUCT_LIFE(ProfinetDcpTimeoutOptions)
STRING_MEMBER(ProfinetDcpTimeoutOptions, SCAN_TIMEOUT_OPTION_NAME) UINT_MEMBER(ProfinetDcpTimeoutOptions, DEFAULT_SCAN_TIMEOUT_MSEC)
STRUCT_MEMBER(ProfinetDcpTimeoutOptions, scanTimeout) STRING_MEMBER(ProfinetDcpTimeoutOptions, RESPONSE_TIMEOUT_OPTION_NAME)
UINT_MEMBER(ProfinetDcpTimeoutOptions, DEFAULT_RESPONSE_TIMEOUT_MSEC) STRUCT_MEMBER(ProfinetDcpTimeoutOptions, responseTimeout)
STRUCT_LIFE(ProfinetDcpRetryOptions)
STRUCT_LIFE(ProfinetDcpBus)
STRUCT_MEMBER(ProfinetDcpBus, timeoutOptions) STRUCT_MEMBER(ProfinetDcpBus, retryOptions)
STRUCT_LIFE(BusHwOptionsDefault)
STRUCT_MEMBER(BusHwOptionsDefault, canBus) STRUCT_MEMBER(BusHwOptionsDefault, modbusSerialBus)
STRUCT_LIFE(CanOpenNmtState)
STRUCT_LIFE(CanOpenNmtService)
STRING_MEMBER(CanOpenNmtService, START) STRING_MEMBER(CanOpenNmtService, PRE_OPERATIONAL)
STRUCT_LIFE(EtherCATState)

// The global instances (Nanolib.canOpenNmtState, ...), borrowed by the C# side.
EXPORT void *EP(canOpenNmtState_get)() { static CanOpenNmtState v; return &v; }
EXPORT void *EP(canOpenNmtService_get)() { static CanOpenNmtService v; return &v; }
EXPORT void *EP(EtherCATStates_get)() { static EtherCATState v; return &v; }
EXPORT void *EP(busHwOptionsDefaults_get)() { static BusHwOptionsDefault v; return &v; }

// ---- std::vector and std::map wrappers (SWIG std_vector.i / std_map.i) -------------------------------

template <class V> static bool inRange(V *v, int index) {
    if (index >= 0 && size_t(index) < v->size()) return true;
    pending(ExIndexOutOfRange, "Index out of range");
    return false;
}

#define VECTOR_LIFE(NAME, T) \
    EXPORT void EP(delete_##NAME)(void *p) { delete static_cast<std::vector<T> *>(p); } \
    EXPORT unsigned int EP(NAME##_size)(void *p) { return unsigned(self<std::vector<T>>(p)->size()); }
// Vectors of objects: getitem points into the vector, Add copies the item in.
#define VECTOR_OF_OBJECTS(NAME, T) \
    VECTOR_LIFE(NAME, T)           \
    EXPORT void *EP(NAME##_getitem)(void *p, int i) { auto *v = self<std::vector<T>>(p); return inRange(v, i) ? &(*v)[i] : nullptr; }

VECTOR_LIFE(ByteVector, uint8_t)
EXPORT void *EP(new_ByteVector__SWIG_0)() { return new std::vector<uint8_t>(); }
EXPORT void EP(ByteVector_Add)(void *p, uint8_t x) { self<std::vector<uint8_t>>(p)->push_back(x); }
EXPORT uint8_t EP(ByteVector_getitemcopy)(void *p, int i) { auto *v = self<std::vector<uint8_t>>(p); return inRange(v, i) ? (*v)[i] : 0; }

VECTOR_OF_OBJECTS(BusHWIdVector, BusHardwareId)
VECTOR_OF_OBJECTS(DeviceIdVector, DeviceId)
EXPORT void *EP(new_DeviceIdVector__SWIG_0)() { return new std::vector<DeviceId>(); }
EXPORT void EP(DeviceIdVector_Add)(void *p, void *x) { self<std::vector<DeviceId>>(p)->push_back(*self<DeviceId>(x)); }
VECTOR_OF_OBJECTS(ProfinetDeviceVector, ProfinetDevice)
EXPORT void *EP(new_ProfinetDeviceVector__SWIG_0)() { return new std::vector<ProfinetDevice>(); }
EXPORT void EP(ProfinetDeviceVector_Add)(void *p, void *x) { self<std::vector<ProfinetDevice>>(p)->push_back(*self<ProfinetDevice>(x)); }
VECTOR_OF_OBJECTS(SampleDataVector, SampleData)
VECTOR_OF_OBJECTS(SampledValueVector, SampledValue)

EXPORT void *EP(new_OdIndexVector__SWIG_2)(int capacity) {
    auto *v = new std::vector<OdIndex>();
    v->reserve(std::max(capacity, 0));
    return v;
}
EXPORT void EP(delete_OdIndexVector)(void *p) { delete static_cast<std::vector<OdIndex> *>(p); }
EXPORT void EP(OdIndexVector_Add)(void *p, OdIndex *x) { self<std::vector<OdIndex>>(p)->push_back(*x); }

typedef std::map<std::string, std::string> StringStringMap;
EXPORT void EP(delete_StringStringMap)(void *p) { delete static_cast<StringStringMap *>(p); }
EXPORT unsigned int EP(StringStringMap_size)(void *p) { return unsigned(self<StringStringMap>(p)->size()); }
EXPORT char *EP(StringStringMap_getitem)(void *p, const char *key) {
    auto *m = self<StringStringMap>(p);
    auto it = m->find(arg(key));
    if (it == m->end()) {
        pending(ExApplication, "key not found");
        return nullptr;
    }
    return str(it->second);
}
EXPORT void *EP(StringStringMap_create_iterator_begin)(void *p) { return new StringStringMap::iterator(self<StringStringMap>(p)->begin()); }
EXPORT char *EP(StringStringMap_get_next_key)(void *p, void *iterator) {
    auto *it = static_cast<StringStringMap::iterator *>(iterator);
    std::string key = (*it)->first;
    ++(*it);
    return str(key);
}
EXPORT void EP(StringStringMap_destroy_iterator)(void *p, void *iterator) { delete static_cast<StringStringMap::iterator *>(iterator); }

// ---- callbacks (SWIG directors) -----------------------------------------------------------------------

EXPORT void *EP(new_NlcScanBusCallback)() { return new NlcScanBusCallback(); }
EXPORT void EP(delete_NlcScanBusCallback)(void *p) { delete static_cast<NlcScanBusCallback *>(p); }
EXPORT void EP(NlcScanBusCallback_director_connect)(void *p, NlcScanBusCallback::Delegate delegate0) { self<NlcScanBusCallback>(p)->delegate0 = delegate0; }
EXPORT void *EP(NlcScanBusCallback_callback)(void *p, int info, void *devicesFound, int data) {
    // The base implementation (a C# class that does not override callback): no error.
    return new ResultVoid();
}

EXPORT void *EP(new_NlcDataTransferCallback)() { return new NlcDataTransferCallback(); }
EXPORT void EP(delete_NlcDataTransferCallback)(void *p) { delete static_cast<NlcDataTransferCallback *>(p); }
EXPORT void EP(NlcDataTransferCallback_director_connect)(void *p, NlcDataTransferCallback::Delegate delegate0) { self<NlcDataTransferCallback>(p)->delegate0 = delegate0; }
EXPORT void *EP(NlcDataTransferCallback_callback)(void *p, int info, int data) { return new ResultVoid(); }

// NlcCallback: a plain callback with no arguments (nothing in the stand-in calls it).
struct NlcCallback {
    void *(*delegate0)() = nullptr;
};
EXPORT void *EP(new_NlcCallback)() { return new NlcCallback(); }
EXPORT void EP(delete_NlcCallback)(void *p) { delete static_cast<NlcCallback *>(p); }
EXPORT void EP(NlcCallback_director_connect)(void *p, void *(*delegate0)()) { self<NlcCallback>(p)->delegate0 = delegate0; }
EXPORT void *EP(NlcCallback_callback)(void *p) { return new ResultVoid(); }

// NlcLoggingCallback (above): for the log lines of the host.
EXPORT void *EP(new_NlcLoggingCallback)() { return new NlcLoggingCallback(); }
EXPORT void EP(delete_NlcLoggingCallback)(void *p) { delete static_cast<NlcLoggingCallback *>(p); }
EXPORT void EP(NlcLoggingCallback_director_connect)(void *p, NlcLoggingCallback::Delegate delegate0) { self<NlcLoggingCallback>(p)->delegate0 = delegate0; }
EXPORT void EP(NlcLoggingCallback_callback)(void *p, const char *payload, const char *formatted, const char *loggerName, unsigned int level, uint64_t time, uint64_t thread) {}

EXPORT void *EP(new_SamplerNotify)() { return new SamplerNotify(); }
EXPORT void EP(delete_SamplerNotify)(void *p) { delete static_cast<SamplerNotify *>(p); }
EXPORT void EP(SamplerNotify_director_connect)(void *p, SamplerNotify::Delegate delegate0) { self<SamplerNotify>(p)->delegate0 = delegate0; }
EXPORT void EP(SamplerNotify_notify)(void *p, void *lastError, int state, void *sampleDatas, int64_t applicationData) {}

// ---- NanoLibAccessor ----------------------------------------------------------------------------------
// One accessor for the process, and one sampler interface and PROFINET DCP; the C# side borrows them.

struct NanoLibAccessor {};
struct SamplerInterface {};
struct ProfinetDCP {};

EXPORT void *EP(getNanoLibAccessor)() {
    static NanoLibAccessor accessor;
    return &accessor;
}
EXPORT void EP(delete_NanoLibAccessor)(void *p) {}
EXPORT void EP(NanoLibAccessor_setLoggingLevel)(void *p, int level) { HOST; host.logLevel = level; }

EXPORT void EP(NanoLibAccessor_setLoggingCallback)(void *p, void *callback, int logModule) {
    HOST;
    loggingCallback = static_cast<NlcLoggingCallback *>(callback);
    loggingModule = logModule;
}
EXPORT void EP(NanoLibAccessor_unsetLoggingCallback)(void *p) {
    HOST;
    loggingCallback = nullptr;
}

EXPORT void *EP(NanoLibAccessor_listAvailableBusHardware)(void *p) {
    HOST;
    auto *r = new ResultBusHwIds();
    r->value = host.busHardware;
    logLine(host, ModuleCore, LevelInfo, std::to_string(r->value.size()) + " bus hardware entries available");
    return r;
}

static int openBus(DeviceHost &host, void *busArg, Result &r) {
    int i = host.busIndex(*self<BusHardwareId>(busArg));
    if (i < 0) r.fail(ResourceNotFound, "No such bus hardware: " + self<BusHardwareId>(busArg)->toString());
    return i;
}

EXPORT void *EP(NanoLibAccessor_openBusHardwareWithProtocol)(void *p, void *bus, void *options) {
    HOST;
    auto *r = new ResultVoid();
    int i = openBus(host, bus, *r);
    if (i < 0) return r;
    host.busOpen[i] = true;
    logLine(host, moduleOf(host.busHardware[i]), LevelInfo, "Bus hardware " + host.busHardware[i].toString() + " opened");
    return r;
}

EXPORT void *EP(NanoLibAccessor_closeBusHardware)(void *p, void *bus) {
    HOST;
    auto *r = new ResultVoid();
    int i = openBus(host, bus, *r);
    if (i < 0) return r;
    host.busOpen[i] = false;
    for (auto &kv : host.added) {
        if (kv.second.id.busHardwareId == host.busHardware[i]) kv.second.connected = false;
    }
    logLine(host, moduleOf(host.busHardware[i]), LevelInfo, "Bus hardware " + host.busHardware[i].toString() + " closed");
    return r;
}

EXPORT void *EP(NanoLibAccessor_setBusState)(void *p, void *bus, const char *state) {
    HOST;
    auto *r = new ResultVoid();
    int i = openBus(host, bus, *r);
    if (i >= 0) host.busState[i] = arg(state);
    return r;
}

EXPORT void *EP(NanoLibAccessor_scanDevices)(void *p, void *bus, void *callback) {
    auto *r = new ResultDeviceIds(DeviceHost::instance().scan(*self<BusHardwareId>(bus), static_cast<NlcScanBusCallback *>(callback)));
    HOST;
    const BusHardwareId &at = *self<BusHardwareId>(bus);
    if (r->error) logLine(host, moduleOf(at), LevelError, "Scan of " + at.toString() + " failed: " + r->message);
    else logLine(host, moduleOf(at), LevelInfo, "Scan of " + at.toString() + " found " + std::to_string(r->value.size()) + " device(s)");
    return r;
}

EXPORT void *EP(NanoLibAccessor_addDevice)(void *p, void *deviceId) {
    HOST;
    auto *r = new ResultDeviceHandle();
    AddedDevice dev;
    dev.id = *self<DeviceId>(deviceId);
    if (host.busIndex(dev.id.busHardwareId) < 0) {
        r->fail(ResourceNotFound, "No such bus hardware: " + dev.id.busHardwareId.toString());
        return r;
    }
    dev.device = host.findDevice(dev.id.busHardwareId, dev.id.deviceId);
    if (dev.id.busHardwareId.protocol == BUS_HARDWARE_ID_PROTOCOL_ETHERCAT) dev.busState = "PRE_OPERATIONAL";
    r->value.value = host.nextHandle++;
    host.added[r->value.value] = dev;
    logLine(host, moduleOf(dev.id.busHardwareId), LevelInfo, "Device " + dev.id.toString() + " added");
    return r;
}

EXPORT void *EP(NanoLibAccessor_removeDevice)(void *p, DeviceHandle handle) {
    DeviceHost &host = DeviceHost::instance();
    std::unique_lock<std::recursive_mutex> guard(host.lock);
    auto *r = new ResultVoid();
    if (AddedDevice *dev = host.device(handle, *r, false)) {
        host.stopSampler(guard, *dev);
        logLine(host, moduleOf(dev->id.busHardwareId), LevelInfo, "Device " + dev->id.toString() + " removed");
        host.added.erase(handle.value);
    }
    return r;
}

EXPORT void *EP(NanoLibAccessor_getDeviceId)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultDeviceId();
    if (AddedDevice *dev = host.device(handle, *r, false)) r->value = dev->id;
    return r;
}

EXPORT void *EP(NanoLibAccessor_connectDevice)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultVoid();
    AddedDevice *dev = host.device(handle, *r, false);
    if (dev == nullptr) return r;
    int bus = host.busIndex(dev->id.busHardwareId);
    if (!host.busOpen[bus]) r->fail(BusUnavailable, "Bus hardware " + dev->id.busHardwareId.toString() + " is not open");
    else if (dev->device == nullptr) r->fail(CommunicationError, "No device answers at " + dev->id.toString());
    else dev->connected = true;
    if (r->error) logLine(host, moduleOf(dev->id.busHardwareId), LevelError, "Device " + dev->id.toString() + " not connected: " + r->message);
    else logLine(host, moduleOf(dev->id.busHardwareId), LevelInfo, "Device " + dev->id.toString() + " connected");
    return r;
}

EXPORT void *EP(NanoLibAccessor_disconnectDevice)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultVoid();
    if (AddedDevice *dev = host.device(handle, *r, false)) {
        dev->connected = false;
        logLine(host, moduleOf(dev->id.busHardwareId), LevelInfo, "Device " + dev->id.toString() + " disconnected");
    }
    return r;
}

static void *connectionState(DeviceHandle handle) {
    HOST;
    auto *r = new ResultConnectionState();
    if (AddedDevice *dev = host.device(handle, *r, false)) r->value = dev->connected ? 1 : 0;
    return r;
}
EXPORT void *EP(NanoLibAccessor_getConnectionState)(void *p, DeviceHandle handle) { return connectionState(handle); }
EXPORT void *EP(NanoLibAccessor_checkConnectionState)(void *p, DeviceHandle handle) { return connectionState(handle); }

EXPORT void *EP(NanoLibAccessor_getDeviceState)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultString();
    if (AddedDevice *dev = host.device(handle, *r, true)) r->value = dev->busState;
    return r;
}

EXPORT void *EP(NanoLibAccessor_setDeviceState)(void *p, DeviceHandle handle, const char *state) {
    HOST;
    auto *r = new ResultVoid();
    if (AddedDevice *dev = host.device(handle, *r, true)) dev->busState = arg(state);
    return r;
}

// Reads one object of a connected device into a number or text result.
static void readInto(DeviceHandle handle, OdIndex at, Result &r, OdValue &value) {
    HOST;
    if (AddedDevice *dev = host.device(handle, r, true)) host.read(*dev, at, r, value);
    if (r.error) logRefused(host, handle, "Read of", at, r);
}

static int64_t asNumber(const OdValue &v) {
    if (v.isNumber) return v.number;
    int64_t n = 0;
    for (size_t i = 0; i < v.bytes.size() && i < 8; i++) n |= int64_t(v.bytes[i]) << (8 * i);
    return n;
}

static std::vector<uint8_t> asBytes(const OdValue &v) {
    if (!v.isNumber) return v.bytes;
    std::vector<uint8_t> bytes;
    for (uint32_t i = 0; i < std::max<uint32_t>(v.bitLength / 8, 1); i++) bytes.push_back(uint8_t(uint64_t(v.number) >> (8 * i)));
    return bytes;
}

EXPORT void *EP(NanoLibAccessor_readNumber)(void *p, DeviceHandle handle, OdIndex at) {
    auto *r = new ResultInt();
    OdValue v;
    readInto(handle, at, *r, v);
    if (!r->error) r->value = asNumber(v);
    return r;
}

EXPORT void *EP(NanoLibAccessor_readString)(void *p, DeviceHandle handle, OdIndex at) {
    auto *r = new ResultString();
    OdValue v;
    readInto(handle, at, *r, v);
    if (!r->error && v.isNumber) r->fail(ODTypeMismatch, "The object holds a number, not a string");
    else if (!r->error) r->value.assign(v.bytes.begin(), v.bytes.end());
    return r;
}

EXPORT void *EP(NanoLibAccessor_readBytes)(void *p, DeviceHandle handle, OdIndex at) {
    auto *r = new ResultArrayByte();
    OdValue v;
    readInto(handle, at, *r, v);
    if (!r->error) r->value = asBytes(v);
    return r;
}

EXPORT void *EP(NanoLibAccessor_writeNumber)(void *p, DeviceHandle handle, int64_t value, OdIndex at, unsigned int bitLength) {
    HOST;
    auto *r = new ResultVoid();
    OdValue v;
    v.number = value;
    v.bitLength = bitLength;
    if (AddedDevice *dev = host.device(handle, *r, true)) host.write(*dev, at, v, *r);
    if (r->error) logRefused(host, handle, "Write of", at, *r);
    return r;
}

EXPORT void *EP(NanoLibAccessor_writeBytes)(void *p, DeviceHandle handle, void *bytes, OdIndex at) {
    HOST;
    auto *r = new ResultVoid();
    OdValue v;
    v.isNumber = false;
    v.bytes = *self<std::vector<uint8_t>>(bytes);
    v.bitLength = uint32_t(v.bytes.size() * 8);
    if (AddedDevice *dev = host.device(handle, *r, true)) host.write(*dev, at, v, *r);
    if (r->error) logRefused(host, handle, "Write of", at, *r);
    return r;
}

// Identity of a device, from its object dictionary.
static void *identityNumber(DeviceHandle handle, OdIndex at) { return EP(NanoLibAccessor_readNumber)(nullptr, handle, at); }
static void *identityText(DeviceHandle handle, OdIndex at) { return EP(NanoLibAccessor_readString)(nullptr, handle, at); }
EXPORT void *EP(NanoLibAccessor_getDeviceVendorId)(void *p, DeviceHandle handle) { return identityNumber(handle, {0x1018, 1}); }
EXPORT void *EP(NanoLibAccessor_getDeviceProductCode)(void *p, DeviceHandle handle) { return identityNumber(handle, {0x1018, 2}); }
EXPORT void *EP(NanoLibAccessor_getDeviceName)(void *p, DeviceHandle handle) { return identityText(handle, {0x1008, 0}); }
EXPORT void *EP(NanoLibAccessor_getDeviceHardwareVersion)(void *p, DeviceHandle handle) { return identityText(handle, {0x1009, 0}); }
EXPORT void *EP(NanoLibAccessor_getDeviceFirmwareBuildId)(void *p, DeviceHandle handle) { return identityText(handle, {0x100A, 0}); }
EXPORT void *EP(NanoLibAccessor_getDeviceSerialNumber)(void *p, DeviceHandle handle) {
    auto *n = static_cast<ResultInt *>(identityNumber(handle, {0x1018, 4}));
    auto *r = new ResultString();
    static_cast<Result &>(*r) = static_cast<Result &>(*n);
    if (!r->error) r->value = std::to_string(n->value);
    delete n;
    return r;
}
EXPORT void *EP(NanoLibAccessor_getDeviceBootloaderBuildId)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultString();
    if (AddedDevice *dev = host.device(handle, *r, true)) r->value = dev->device->bootloaderBuildId;
    return r;
}
EXPORT void *EP(NanoLibAccessor_getDeviceBootloaderVersion)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultInt();
    if (AddedDevice *dev = host.device(handle, *r, true)) r->value = dev->device->bootloaderVersion;
    return r;
}
EXPORT void *EP(NanoLibAccessor_getDeviceHardwareGroup)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultInt();
    host.device(handle, *r, true); // group 0, the hardware's own: no upload changes it
    return r;
}
EXPORT void *EP(NanoLibAccessor_getDeviceUid)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultArrayByte();
    if (AddedDevice *dev = host.device(handle, *r, true)) {
        uint32_t serial = uint32_t(dev->device->od[(0x1018u << 8) | 4].number);
        r->value = {0x53, 0x49, 0x4D, 0x00, uint8_t(serial >> 24), uint8_t(serial >> 16), uint8_t(serial >> 8), uint8_t(serial)};
    }
    return r;
}

// Uploads: the bytes are taken, progress goes to the callback to the end; a firmware or bootloader
// file's header gives the device its identity.

static void *upload(DeviceHandle handle, const std::vector<uint8_t> &data, void *callback, int target) {
    return new ResultVoid(DeviceHost::instance().upload(handle, data, static_cast<NlcDataTransferCallback *>(callback), target));
}

EXPORT void *EP(NanoLibAccessor_uploadFirmware)(void *p, DeviceHandle handle, void *data, void *callback) {
    return upload(handle, *self<std::vector<uint8_t>>(data), callback, UploadFirmware);
}
EXPORT void *EP(NanoLibAccessor_uploadBootloader)(void *p, DeviceHandle handle, void *data, void *callback) {
    return upload(handle, *self<std::vector<uint8_t>>(data), callback, UploadBootloader);
}
EXPORT void *EP(NanoLibAccessor_uploadBootloaderFirmware)(void *p, DeviceHandle handle, void *bootloader, void *firmware, void *callback) {
    auto *r = static_cast<ResultVoid *>(upload(handle, *self<std::vector<uint8_t>>(bootloader), callback, UploadBootloader));
    if (r->error) return r;
    delete r;
    return upload(handle, *self<std::vector<uint8_t>>(firmware), callback, UploadFirmware);
}
EXPORT void *EP(NanoLibAccessor_uploadNanoJ)(void *p, DeviceHandle handle, void *data, void *callback) {
    return upload(handle, *self<std::vector<uint8_t>>(data), callback, UploadNanoJ);
}

static ProfinetDCP profinetDCP;
static SamplerInterface samplerInterface;
EXPORT void *EP(NanoLibAccessor_getProfinetDCP)(void *p) { return &profinetDCP; }
EXPORT void *EP(NanoLibAccessor_getSamplerInterface)(void *p) { return &samplerInterface; }

// ---- PROFINET DCP ---------------------------------------------------------------------------------------
// Answers on the REST bus hardware of a network interface (not the loopback), where it finds the
// one simulated device.

EXPORT void EP(delete_ProfinetDCP)(void *p) {}

static void dcpBus(void *bus, Result &r) {
    HOST;
    int i = host.busIndex(*self<BusHardwareId>(bus));
    if (i < 0 || host.busHardware[i].protocol != BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API || host.busHardware[i].hardwareSpecifier == "lo")
        r.fail(ResourceNotFound, "PROFINET DCP is not available on " + self<BusHardwareId>(bus)->toString());
}

static void *dcpResult(void *bus) {
    auto *r = new ResultVoid();
    dcpBus(bus, *r);
    return r;
}

EXPORT void *EP(ProfinetDCP_isServiceAvailable)(void *p, void *bus) { return dcpResult(bus); }
EXPORT void *EP(ProfinetDCP_scanProfinetDevices)(void *p, void *bus) {
    auto *r = new ResultProfinetDevices();
    dcpBus(bus, *r);
    if (!r->error) r->value.push_back(DeviceHost::instance().profinetDevice);
    return r;
}
EXPORT void *EP(ProfinetDCP_setupProfinetDevice)(void *p, void *bus, void *device, unsigned int savePermanent) {
    auto *r = static_cast<ResultVoid *>(dcpResult(bus));
    if (!r->error) {
        HOST;
        const ProfinetDevice &d = *self<ProfinetDevice>(device);
        host.profinetDevice.deviceName = d.deviceName;
        host.profinetDevice.ipAddress = d.ipAddress;
        host.profinetDevice.netMask = d.netMask;
        host.profinetDevice.defaultGateway = d.defaultGateway;
        // The REST device answers at its new address (its device id is its IP address).
        host.devices[host.busIndex(*self<BusHardwareId>(bus))].id.deviceId = d.ipAddress;
    }
    return r;
}
EXPORT void *EP(ProfinetDCP_resetProfinetDevice)(void *p, void *bus, void *device) { return dcpResult(bus); }
EXPORT void *EP(ProfinetDCP_blinkProfinetDevice)(void *p, void *bus, void *device) { return dcpResult(bus); }
EXPORT void *EP(ProfinetDCP_validateProfinetDeviceIp)(void *p, void *bus, void *device) {
    auto *r = static_cast<ResultVoid *>(dcpResult(bus));
    if (!r->error && self<ProfinetDevice>(device)->ipAddress == 0) r->fail(InvalidArguments, "The device has no IP address");
    return r;
}

EXPORT void *EP(new_ProfinetDevice)() { return new ProfinetDevice(); }
EXPORT void EP(delete_ProfinetDevice)(void *p) { delete static_cast<ProfinetDevice *>(p); }
EXPORT void EP(ProfinetDevice_deviceName_set)(void *p, const char *v) { self<ProfinetDevice>(p)->deviceName = arg(v); }
EXPORT char *EP(ProfinetDevice_deviceName_get)(void *p) { return str(self<ProfinetDevice>(p)->deviceName); }
EXPORT void EP(ProfinetDevice_deviceVendor_set)(void *p, const char *v) { self<ProfinetDevice>(p)->deviceVendor = arg(v); }
EXPORT char *EP(ProfinetDevice_deviceVendor_get)(void *p) { return str(self<ProfinetDevice>(p)->deviceVendor); }
EXPORT void EP(ProfinetDevice_macAddress_set)(void *p, void *mac) { std::memcpy(self<ProfinetDevice>(p)->macAddress, self<uint8_t>(mac), 6); }
EXPORT void *EP(ProfinetDevice_macAddress_get)(void *p) { return self<ProfinetDevice>(p)->macAddress; }
EXPORT void EP(ProfinetDevice_ipAddress_set)(void *p, unsigned int v) { self<ProfinetDevice>(p)->ipAddress = v; }
EXPORT unsigned int EP(ProfinetDevice_ipAddress_get)(void *p) { return self<ProfinetDevice>(p)->ipAddress; }
EXPORT void EP(ProfinetDevice_netMask_set)(void *p, unsigned int v) { self<ProfinetDevice>(p)->netMask = v; }
EXPORT unsigned int EP(ProfinetDevice_netMask_get)(void *p) { return self<ProfinetDevice>(p)->netMask; }
EXPORT void EP(ProfinetDevice_defaultGateway_set)(void *p, unsigned int v) { self<ProfinetDevice>(p)->defaultGateway = v; }
EXPORT unsigned int EP(ProfinetDevice_defaultGateway_get)(void *p) { return self<ProfinetDevice>(p)->defaultGateway; }

// MacAddress: six bytes (std::array<uint8_t, 6>).
struct MacAddress {
    uint8_t bytes[6] = {0, 0, 0, 0, 0, 0};
};
EXPORT void EP(delete_MacAddress)(void *p) { delete static_cast<MacAddress *>(p); }
EXPORT unsigned int EP(MacAddress_size)(void *p) { return 6; }
static bool macIndex(int i) {
    if (i >= 0 && i < 6) return true;
    pending(ExIndexOutOfRange, "Index out of range");
    return false;
}
EXPORT uint8_t EP(MacAddress_getitemcopy)(void *p, int i) { return macIndex(i) ? self<MacAddress>(p)->bytes[i] : 0; }

// ---- sampler ------------------------------------------------------------------------------------------

EXPORT void *EP(new_SamplerTrigger)() { return new SamplerTrigger(); }
EXPORT void EP(delete_SamplerTrigger)(void *p) { delete static_cast<SamplerTrigger *>(p); }
EXPORT void EP(SamplerTrigger_condition_set)(void *p, int v) { self<SamplerTrigger>(p)->condition = v; }
EXPORT int EP(SamplerTrigger_condition_get)(void *p) { return self<SamplerTrigger>(p)->condition; }
EXPORT void EP(SamplerTrigger_address_set)(void *p, OdIndex *v) { self<SamplerTrigger>(p)->address = *v; }
EXPORT void *EP(SamplerTrigger_address_get)(void *p) { return &self<SamplerTrigger>(p)->address; }
EXPORT void EP(SamplerTrigger_value_set)(void *p, unsigned int v) { self<SamplerTrigger>(p)->value = v; }
EXPORT unsigned int EP(SamplerTrigger_value_get)(void *p) { return self<SamplerTrigger>(p)->value; }

static const unsigned int MAX_TRACKED_ADDRESSES = 12;
EXPORT void *EP(new_SamplerConfiguration)() { return new SamplerConfiguration(); }
EXPORT void EP(delete_SamplerConfiguration)(void *p) { delete static_cast<SamplerConfiguration *>(p); }
EXPORT unsigned int EP(SamplerConfiguration_MAX_TRACKED_ADDRESSES_get)() { return MAX_TRACKED_ADDRESSES; }
EXPORT void EP(SamplerConfiguration_mode_set)(void *p, int v) { self<SamplerConfiguration>(p)->mode = v; }
EXPORT int EP(SamplerConfiguration_mode_get)(void *p) { return self<SamplerConfiguration>(p)->mode; }
EXPORT void EP(SamplerConfiguration_usingSoftwareImplementation_set)(void *p, unsigned int v) { self<SamplerConfiguration>(p)->usingSoftwareImplementation = v; }
EXPORT unsigned int EP(SamplerConfiguration_usingSoftwareImplementation_get)(void *p) { return self<SamplerConfiguration>(p)->usingSoftwareImplementation; }
EXPORT void EP(SamplerConfiguration_periodMilliseconds_set)(void *p, uint16_t v) { self<SamplerConfiguration>(p)->periodMilliseconds = v; }
EXPORT uint16_t EP(SamplerConfiguration_periodMilliseconds_get)(void *p) { return self<SamplerConfiguration>(p)->periodMilliseconds; }
EXPORT void EP(SamplerConfiguration_durationMilliseconds_set)(void *p, unsigned int v) { self<SamplerConfiguration>(p)->durationMilliseconds = v; }
EXPORT unsigned int EP(SamplerConfiguration_durationMilliseconds_get)(void *p) { return self<SamplerConfiguration>(p)->durationMilliseconds; }
EXPORT void EP(SamplerConfiguration_startTrigger_set)(void *p, void *v) { self<SamplerConfiguration>(p)->startTrigger = *self<SamplerTrigger>(v); }
EXPORT void *EP(SamplerConfiguration_startTrigger_get)(void *p) { return &self<SamplerConfiguration>(p)->startTrigger; }
EXPORT void EP(SamplerConfiguration_stopTrigger_set)(void *p, void *v) { self<SamplerConfiguration>(p)->stopTrigger = *self<SamplerTrigger>(v); }
EXPORT void *EP(SamplerConfiguration_stopTrigger_get)(void *p) { return &self<SamplerConfiguration>(p)->stopTrigger; }
EXPORT void EP(SamplerConfiguration_trackedAddresses_set)(void *p, void *v) { self<SamplerConfiguration>(p)->trackedAddresses = *self<std::vector<OdIndex>>(v); }
EXPORT void *EP(SamplerConfiguration_trackedAddresses_get)(void *p) { return &self<SamplerConfiguration>(p)->trackedAddresses; }

EXPORT void EP(delete_SampledValue)(void *p) { delete static_cast<SampledValue *>(p); }
EXPORT void EP(SampledValue_value_set)(void *p, int64_t v) { self<SampledValue>(p)->value = v; }
EXPORT int64_t EP(SampledValue_value_get)(void *p) { return self<SampledValue>(p)->value; }
EXPORT void EP(SampledValue_collectTimeMsec_set)(void *p, uint64_t v) { self<SampledValue>(p)->collectTimeMsec = v; }
EXPORT uint64_t EP(SampledValue_collectTimeMsec_get)(void *p) { return self<SampledValue>(p)->collectTimeMsec; }

EXPORT void EP(delete_SampleData)(void *p) { delete static_cast<SampleData *>(p); }
EXPORT void EP(SampleData_iterationNumber_set)(void *p, uint64_t v) { self<SampleData>(p)->iterationNumber = v; }
EXPORT uint64_t EP(SampleData_iterationNumber_get)(void *p) { return self<SampleData>(p)->iterationNumber; }
EXPORT void EP(SampleData_sampledValues_set)(void *p, void *v) { self<SampleData>(p)->sampledValues = *self<std::vector<SampledValue>>(v); }
EXPORT void *EP(SampleData_sampledValues_get)(void *p) { return &self<SampleData>(p)->sampledValues; }

EXPORT void EP(delete_SamplerInterface)(void *p) {}

EXPORT void *EP(SamplerInterface_configure)(void *p, DeviceHandle handle, void *configuration) {
    HOST;
    auto *r = new ResultVoid();
    AddedDevice *dev = host.device(handle, *r, true);
    if (dev == nullptr) return r;
    const SamplerConfiguration &config = *self<SamplerConfiguration>(configuration);
    if (config.trackedAddresses.empty() || config.trackedAddresses.size() > MAX_TRACKED_ADDRESSES) {
        r->fail(InvalidArguments, "Between 1 and 12 tracked addresses are needed");
    } else if (dev->samplerState == SamplerRunning) {
        r->fail(InvalidOperation, "The sampler is running");
    } else {
        dev->samplerConfig = config;
        dev->samplerState = SamplerConfigured;
        dev->samples.clear();
    }
    return r;
}

EXPORT void *EP(SamplerInterface_start)(void *p, DeviceHandle handle, void *notify, int64_t applicationData) {
    return new ResultVoid(DeviceHost::instance().startSampler(handle, static_cast<SamplerNotify *>(notify), applicationData));
}

EXPORT void *EP(SamplerInterface_stop)(void *p, DeviceHandle handle) {
    DeviceHost &host = DeviceHost::instance();
    std::unique_lock<std::recursive_mutex> guard(host.lock);
    auto *r = new ResultVoid();
    if (AddedDevice *dev = host.device(handle, *r, false)) host.stopSampler(guard, *dev);
    return r;
}

EXPORT void *EP(SamplerInterface_getState)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultSamplerState();
    if (AddedDevice *dev = host.device(handle, *r, false)) r->value = dev->samplerState;
    return r;
}

EXPORT void *EP(SamplerInterface_getData)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultSampleDataArray();
    if (AddedDevice *dev = host.device(handle, *r, false)) r->value = dev->samples;
    return r;
}

EXPORT void *EP(SamplerInterface_getLastError)(void *p, DeviceHandle handle) {
    HOST;
    auto *r = new ResultVoid();
    if (AddedDevice *dev = host.device(handle, *r, false)) *r = dev->samplerLastError;
    return r;
}
