using System.Reflection;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.ts;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.services.nanolib.service.iface;
using Nlc;

namespace lanbenia.pnds.tests.nanolib;

// The tests' ISystemDevice over a bus adapter's connected device, because CommService's own
// (SystemDevice, which needs WPF's dispatcher) can't load here. It answers only the members the
// services under test call, and not as SystemDevice does: every write is 32 bits wide and the
// NanoJ status is read straight from 0x2301.
public class BusAdapterSystemDevice : DispatchProxy
{
    private IBusAdapter _adapter = null!;
    private DeviceHandle _handle;
    private LogModule _logModule;
    private TraceLogCallback? _traceLog;
    private NanolibLogEventHandler? _logItem;

    internal static ISystemDevice Create(IBusAdapter adapter, DeviceHandle handle, LogModule logModule = LogModule.NanolibCore)
    {
        ISystemDevice device = Create<ISystemDevice, BusAdapterSystemDevice>();
        var self = (BusAdapterSystemDevice)(object)device;
        (self._adapter, self._handle, self._logModule) = (adapter, handle, logModule);
        return device;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        switch (method!.Name)
        {
            case "get_IsConnectedFirmware":
                return true;
            case "get_NanoJStatus":
                return (int)_adapter.ReadObject(_handle, 0x2301, 0);
            case "ReadObject":
                return _adapter.ReadObject(_handle, (ushort)args![0]!, (byte)args[1]!);
            case "WriteObject":
                _adapter.WriteObject(_handle, (ushort)args![0]!, (byte)args[1]!, (long)args[2]!, 32);
                return true;
            case "add_LogItem":
                _logItem += (NanolibLogEventHandler)args![0]!;
                return null;
            case "remove_LogItem":
                _logItem -= (NanolibLogEventHandler)args![0]!;
                return null;
            case "InitLogging":
                _traceLog = new TraceLogCallback();
                _traceLog.NanolibLogging += item => _logItem?.Invoke(this, item);
                Nanolib.getNanoLibAccessor().setLoggingLevel(LogLevel.Trace);
                Nanolib.getNanoLibAccessor().setLoggingCallback(_traceLog, _logModule);
                return null;
            case "ShutdownLogging":
                Nanolib.getNanoLibAccessor().unsetLoggingCallback();
                _traceLog?.Dispose();
                return null;
            default:
                throw new NotSupportedException(method.Name);
        }
    }
}
