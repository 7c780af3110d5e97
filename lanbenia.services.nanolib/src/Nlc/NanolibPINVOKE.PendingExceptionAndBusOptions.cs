/*
 * Declares native entry points of the nanolib_csharp library, plus a per-thread slot that carries
 * exceptions out of native calls. During a call, Set stores an exception. When control returns,
 * the wrapper method asks Pending and throws what Retrieve hands back, which empties the slot. Set
 * refuses to overwrite a slot that still holds an exception. Each extern method maps to one entry
 * name and returns a string, number or raw pointer for the wrapper classes to wrap. They take
 * HandleRef so the calling wrapper stays reachable until the native call returns.
 */
namespace Nlc {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// The rest of the native entry points: the pending exception store that the exception callbacks
/// fill, and the entries of the option tables, the PEAK adapter, the logging callback and the
/// log level constants, named after the same CSharp__Nlc_*___ pattern as the others.
/// </summary>
partial class NanolibPINVOKE {

  /// <summary>
  /// Holds the exception that native code reported during a call, per thread, until the wrapper
  /// method that made the call throws it.
  /// </summary>
  public class SWIGPendingException {
    /// <summary>
    /// ThreadStatic gives each thread its own slot, so an exception set during one thread's native
    /// call is seen only by that thread's Pending and Retrieve. The field initializer runs only
    /// once, but every other thread starts from the default, null, so the effect is the same.
    /// </summary>
    [ThreadStatic]
    private static Exception pendingException = null;
    /// <summary>
    /// Shared by all threads, unlike the slot, and Pending tests it before the slot. Example:
    /// thread A sets one exception and the count becomes 1. Thread B's Pending still returns false,
    /// because B's own slot is null.
    /// </summary>
    private static int numExceptionsPending = 0;
    /// <summary>
    /// Guards only the counter updates. The slot needs no lock, because each thread touches only
    /// its own.
    /// </summary>
    private static object exceptionsLock = new object();

    /// <summary>
    /// True only when the shared count is above zero and this thread's slot holds an exception.
    /// </summary>
    public static bool Pending {
      get {
        return numExceptionsPending > 0 && pendingException != null;
      }
    }

    /// <summary>
    /// When this thread's slot is still full, throws ApplicationException with e as the inner
    /// exception. In that case e is not stored and the counter does not change, so the earlier
    /// exception is never silently replaced.
    /// </summary>
    public static void Set(Exception e) {
      if (pendingException != null)
        throw new ApplicationException("FATAL: An earlier pending exception from unmanaged code was missed and thus not thrown (" + pendingException.ToString() + ")", e);
      // The slot is filled first and the count raised second. Only this thread reads this slot, so
      // no other thread can see the half-done state through its own Pending.
      pendingException = e;
      lock(exceptionsLock) {
        numExceptionsPending++;
      }
    }

    /// <summary>
    /// Returns null and changes nothing when nothing is pending for this thread. Otherwise it
    /// returns the stored exception, empties the slot and lowers the count, so an immediate second
    /// Retrieve returns null. The wrapper methods shown call it only after Pending returned true.
    /// </summary>
    public static Exception Retrieve() {
      Exception e = null;
      if (numExceptionsPending > 0 && pendingException != null) {
        e = pendingException;
        pendingException = null;
        lock(exceptionsLock) {
          numExceptionsPending--;
        }
      }
      return e;
    }
  }

  /// <summary>
  /// Takes no HandleRef, since it reads a value that belongs to no wrapped object. With a string
  /// return type, the marshaler copies the returned native text into a managed string and frees the
  /// native buffer with CoTaskMemFree.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_PEAK_get___")]
  public static extern string BUS_HARDWARE_ID_PEAK_get();

  /// <summary>
  /// The log level getters return int, the same type that setLoggingLevel casts LogLevel to before
  /// its native call. Each getter reads the value from the library on every call.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_LOG_LEVEL_TRACE_get___")]
  public static extern int LOG_LEVEL_TRACE_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_LOG_LEVEL_DEBUG_get___")]
  public static extern int LOG_LEVEL_DEBUG_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_LOG_LEVEL_INFO_get___")]
  public static extern int LOG_LEVEL_INFO_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_LOG_LEVEL_WARN_get___")]
  public static extern int LOG_LEVEL_WARN_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_LOG_LEVEL_ERROR_get___")]
  public static extern int LOG_LEVEL_ERROR_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_LOG_LEVEL_CRITICAL_get___")]
  public static extern int LOG_LEVEL_CRITICAL_get();

  /// <summary>
  /// OFF is read the same way as the other levels; nothing here caches the result.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_LOG_LEVEL_OFF_get___")]
  public static extern int LOG_LEVEL_OFF_get();

  /// <summary>
  /// One ushort getter per PCAN USB channel, numbered 1 through 16. Their values come from the
  /// library and are not computed in managed code.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS1_get___")]
  public static extern ushort PCAN_USBBUS1_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS2_get___")]
  public static extern ushort PCAN_USBBUS2_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS3_get___")]
  public static extern ushort PCAN_USBBUS3_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS4_get___")]
  public static extern ushort PCAN_USBBUS4_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS5_get___")]
  public static extern ushort PCAN_USBBUS5_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS6_get___")]
  public static extern ushort PCAN_USBBUS6_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS7_get___")]
  public static extern ushort PCAN_USBBUS7_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS8_get___")]
  public static extern ushort PCAN_USBBUS8_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS9_get___")]
  public static extern ushort PCAN_USBBUS9_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS10_get___")]
  public static extern ushort PCAN_USBBUS10_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS11_get___")]
  public static extern ushort PCAN_USBBUS11_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS12_get___")]
  public static extern ushort PCAN_USBBUS12_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS13_get___")]
  public static extern ushort PCAN_USBBUS13_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS14_get___")]
  public static extern ushort PCAN_USBBUS14_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS15_get___")]
  public static extern ushort PCAN_USBBUS15_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PCAN_USBBUS16_get___")]
  public static extern ushort PCAN_USBBUS16_get();

  /// <summary>
  /// Returns a raw pointer. A wrapper must take it with ownership and pass it back to
  /// delete_PeakAdapterBusNumber at most once, which the Dispose pattern of the wrapper classes
  /// ensures.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_PeakAdapterBusNumber___")]
  public static extern IntPtr new_PeakAdapterBusNumber();

  /// <summary>
  /// Receives the HandleRef of the wrapper being disposed, after that wrapper has already cleared
  /// its ownership flag.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_PeakAdapterBusNumber___")]
  public static extern void delete_PeakAdapterBusNumber(HandleRef jarg1);

  /// <summary>
  /// Each BUS_NUMBER getter reads one string member of the object the HandleRef points to. Here
  /// number 1 carries the DEFAULT suffix, while the IXXAT table puts it on number 0.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_1_DEFAULT_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_1_DEFAULT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_2_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_2_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_3_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_3_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_4_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_4_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_5_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_5_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_6_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_6_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_7_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_7_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_8_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_8_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_9_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_9_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_10_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_10_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_11_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_11_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_12_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_12_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_13_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_13_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_14_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_14_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_15_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_15_get(HandleRef jarg1);

  /// <summary>
  /// The last of the PEAK bus number getters; like the others, it returns a string taken from the
  /// native object.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_PeakAdapterBusNumber_BUS_NUMBER_16_get___")]
  public static extern string PeakAdapterBusNumber_BUS_NUMBER_16_get(HandleRef jarg1);

  /// <summary>
  /// The PEAK counterpart of new_Ixxat, with a matching delete and the same two members.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_Peak___")]
  public static extern IntPtr new_Peak();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_Peak___")]
  public static extern void delete_Peak(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Peak_ADAPTER_BUS_NUMBER_OPTIONS_NAME_get___")]
  public static extern string Peak_ADAPTER_BUS_NUMBER_OPTIONS_NAME_get(HandleRef jarg1);

  /// <summary>
  /// Returns a raw pointer to the nested table. The wrapper side decides ownership and whether a
  /// zero pointer becomes null, as CanBus does for its tables.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Peak_adapterBusNumber_get___")]
  public static extern IntPtr Peak_adapterBusNumber_get(HandleRef jarg1);

  /// <summary>
  /// The Modbus serial timeout table. Its two option names are strings and its two defaults are
  /// uint values.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ModbusSerialTimeoutOptions___")]
  public static extern IntPtr new_ModbusSerialTimeoutOptions();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ModbusSerialTimeoutOptions___")]
  public static extern void delete_ModbusSerialTimeoutOptions(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialTimeoutOptions_NOMINAL_TIMEOUT_OPTION_NAME_get___")]
  public static extern string ModbusSerialTimeoutOptions_NOMINAL_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialTimeoutOptions_MINIMUM_TIMEOUT_OPTION_NAME_get___")]
  public static extern string ModbusSerialTimeoutOptions_MINIMUM_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  /// <summary>
  /// The DEFAULT_* getters return plain uint values. The lowercase getters below return pointers to
  /// nested objects that need a wrapper of their own.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialTimeoutOptions_DEFAULT_NOMINAL_TIMEOUT_get___")]
  public static extern uint ModbusSerialTimeoutOptions_DEFAULT_NOMINAL_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialTimeoutOptions_DEFAULT_MINIMUM_TIMEOUT_get___")]
  public static extern uint ModbusSerialTimeoutOptions_DEFAULT_MINIMUM_TIMEOUT_get(HandleRef jarg1);

  /// <summary>
  /// Both timeout getters return raw pointers, so each result has to be wrapped before use.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialTimeoutOptions_nominalTimeout_get___")]
  public static extern IntPtr ModbusSerialTimeoutOptions_nominalTimeout_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialTimeoutOptions_minimumTimeout_get___")]
  public static extern IntPtr ModbusSerialTimeoutOptions_minimumTimeout_get(HandleRef jarg1);

  /// <summary>
  /// Only construction and deletion are declared for this type, so it carries no readable members
  /// through these entries.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ModbusSerialRetryOptions___")]
  public static extern IntPtr new_ModbusSerialRetryOptions();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ModbusSerialRetryOptions___")]
  public static extern void delete_ModbusSerialRetryOptions(HandleRef jarg1);

  /// <summary>
  /// The Modbus serial bus table holds two option names and four nested tables: baud rate, parity,
  /// timeouts and retries.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ModbusSerialBus___")]
  public static extern IntPtr new_ModbusSerialBus();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ModbusSerialBus___")]
  public static extern void delete_ModbusSerialBus(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialBus_BAUD_RATE_OPTIONS_NAME_get___")]
  public static extern string ModbusSerialBus_BAUD_RATE_OPTIONS_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialBus_PARITY_OPTIONS_NAME_get___")]
  public static extern string ModbusSerialBus_PARITY_OPTIONS_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialBus_baudRate_get___")]
  public static extern IntPtr ModbusSerialBus_baudRate_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialBus_parity_get___")]
  public static extern IntPtr ModbusSerialBus_parity_get(HandleRef jarg1);

  /// <summary>
  /// Points at an object of the ModbusSerialTimeoutOptions kind declared above; the result is a raw
  /// pointer, like the other nested getters.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialBus_timeoutOptions_get___")]
  public static extern IntPtr ModbusSerialBus_timeoutOptions_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusSerialBus_retryOptions_get___")]
  public static extern IntPtr ModbusSerialBus_retryOptions_get(HandleRef jarg1);

  /// <summary>
  /// The Modbus TCP timeout table, with separate TCP and UDP option names and uint defaults.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ModbusTcpTimeoutOptions___")]
  public static extern IntPtr new_ModbusTcpTimeoutOptions();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ModbusTcpTimeoutOptions___")]
  public static extern void delete_ModbusTcpTimeoutOptions(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpTimeoutOptions_TCP_TIMEOUT_OPTION_NAME_get___")]
  public static extern string ModbusTcpTimeoutOptions_TCP_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpTimeoutOptions_UDP_TIMEOUT_OPTION_NAME_get___")]
  public static extern string ModbusTcpTimeoutOptions_UDP_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpTimeoutOptions_DEFAULT_TCP_TIMEOUT_get___")]
  public static extern uint ModbusTcpTimeoutOptions_DEFAULT_TCP_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpTimeoutOptions_DEFAULT_UDP_TIMEOUT_get___")]
  public static extern uint ModbusTcpTimeoutOptions_DEFAULT_UDP_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpTimeoutOptions_tcpTimeout_get___")]
  public static extern IntPtr ModbusTcpTimeoutOptions_tcpTimeout_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpTimeoutOptions_udpTimeout_get___")]
  public static extern IntPtr ModbusTcpTimeoutOptions_udpTimeout_get(HandleRef jarg1);

  /// <summary>
  /// Unlike the serial retry table, the TCP retry table exposes an option name, a uint default and
  /// a nested getter.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ModbusTcpRetryOptions___")]
  public static extern IntPtr new_ModbusTcpRetryOptions();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ModbusTcpRetryOptions___")]
  public static extern void delete_ModbusTcpRetryOptions(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpRetryOptions_TCP_MAX_RETRIES_OPTION_NAME_get___")]
  public static extern string ModbusTcpRetryOptions_TCP_MAX_RETRIES_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpRetryOptions_DEFAULT_TCP_MAX_RETRIES_get___")]
  public static extern uint ModbusTcpRetryOptions_DEFAULT_TCP_MAX_RETRIES_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpRetryOptions_tcpMaxRetries_get___")]
  public static extern IntPtr ModbusTcpRetryOptions_tcpMaxRetries_get(HandleRef jarg1);

  /// <summary>
  /// The Modbus TCP bus table, holding only the two nested option tables.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ModbusTcpBus___")]
  public static extern IntPtr new_ModbusTcpBus();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ModbusTcpBus___")]
  public static extern void delete_ModbusTcpBus(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpBus_timeoutOptions_get___")]
  public static extern IntPtr ModbusTcpBus_timeoutOptions_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ModbusTcpBus_retryOptions_get___")]
  public static extern IntPtr ModbusTcpBus_retryOptions_get(HandleRef jarg1);

  /// <summary>
  /// The PROFINET DCP timeout table follows the same shape as the Modbus tables: option names, uint
  /// defaults and nested pointers.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ProfinetDcpTimeoutOptions___")]
  public static extern IntPtr new_ProfinetDcpTimeoutOptions();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ProfinetDcpTimeoutOptions___")]
  public static extern void delete_ProfinetDcpTimeoutOptions(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDcpTimeoutOptions_SCAN_TIMEOUT_OPTION_NAME_get___")]
  public static extern string ProfinetDcpTimeoutOptions_SCAN_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDcpTimeoutOptions_RESPONSE_TIMEOUT_OPTION_NAME_get___")]
  public static extern string ProfinetDcpTimeoutOptions_RESPONSE_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDcpTimeoutOptions_DEFAULT_SCAN_TIMEOUT_MSEC_get___")]
  public static extern uint ProfinetDcpTimeoutOptions_DEFAULT_SCAN_TIMEOUT_MSEC_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDcpTimeoutOptions_DEFAULT_RESPONSE_TIMEOUT_MSEC_get___")]
  public static extern uint ProfinetDcpTimeoutOptions_DEFAULT_RESPONSE_TIMEOUT_MSEC_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDcpTimeoutOptions_scanTimeout_get___")]
  public static extern IntPtr ProfinetDcpTimeoutOptions_scanTimeout_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDcpTimeoutOptions_responseTimeout_get___")]
  public static extern IntPtr ProfinetDcpTimeoutOptions_responseTimeout_get(HandleRef jarg1);

  /// <summary>
  /// As with the serial retry table, only construction and deletion are declared.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ProfinetDcpRetryOptions___")]
  public static extern IntPtr new_ProfinetDcpRetryOptions();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ProfinetDcpRetryOptions___")]
  public static extern void delete_ProfinetDcpRetryOptions(HandleRef jarg1);

  /// <summary>
  /// The PROFINET DCP bus table, holding timeout and retry option pointers.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ProfinetDcpBus___")]
  public static extern IntPtr new_ProfinetDcpBus();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ProfinetDcpBus___")]
  public static extern void delete_ProfinetDcpBus(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDcpBus_timeoutOptions_get___")]
  public static extern IntPtr ProfinetDcpBus_timeoutOptions_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDcpBus_retryOptions_get___")]
  public static extern IntPtr ProfinetDcpBus_retryOptions_get(HandleRef jarg1);

  /// <summary>
  /// Backs CanBus.peak, which turns a zero result into null and otherwise wraps it without
  /// ownership.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBus_peak_get___")]
  public static extern IntPtr CanBus_peak_get(HandleRef jarg1);

  /// <summary>
  /// Returns a raw pointer to the serial bus table inside the default options object the HandleRef
  /// points to.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHwOptionsDefault_modbusSerialBus_get___")]
  public static extern IntPtr BusHwOptionsDefault_modbusSerialBus_get(HandleRef jarg1);

  /// <summary>
  /// Pairs with new_NlcLoggingCallback below; the owning wrapper calls it at most once.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_NlcLoggingCallback___")]
  public static extern void delete_NlcLoggingCallback(HandleRef jarg1);

  /// <summary>
  /// Calls the callback method with three strings, a uint and two ulongs. Its parameters carry no
  /// names beyond jarg2 to jarg7.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NlcLoggingCallback_callback___")]
  public static extern void NlcLoggingCallback_callback(HandleRef jarg1, string jarg2, string jarg3, string jarg4, uint jarg5, ulong jarg6, ulong jarg7);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_NlcLoggingCallback___")]
  public static extern IntPtr new_NlcLoggingCallback();

  /// <summary>
  /// Hands native code a delegate. Native code does not keep a marshaled delegate alive, so the
  /// managed side must hold a reference to it for as long as native code may call it.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NlcLoggingCallback_director_connect___")]
  public static extern void NlcLoggingCallback_director_connect(HandleRef jarg1, NlcLoggingCallback.SwigDelegateNlcLoggingCallback_0 delegate0);

  /// <summary>
  /// Takes the accessor's and the callback's HandleRefs, plus the log module as an int, matching
  /// the casts in NanoLibAccessor.setLoggingCallback.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_setLoggingCallback___")]
  public static extern void NanoLibAccessor_setLoggingCallback(HandleRef jarg1, HandleRef jarg2, int jarg3);

  /// <summary>
  /// Takes only the accessor's HandleRef, so a callback registration is cleared per accessor rather
  /// than per callback.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_unsetLoggingCallback___")]
  public static extern void NanoLibAccessor_unsetLoggingCallback(HandleRef jarg1);
}

}
