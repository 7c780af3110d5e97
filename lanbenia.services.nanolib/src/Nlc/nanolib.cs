/*
 * Exposes values and objects held by the native library as static members of one class, each read
 * going through NanolibPINVOKE. Pointer-valued getters turn a zero pointer into null and otherwise
 * build a new managed wrapper around it. Scalar and string properties call their native getter on
 * every read. The log-level fields differ: they are read once, when the type's static fields are
 * initialized.
 */
using System;
namespace Nlc {
public class Nanolib {
  /// <summary>
  /// Nothing is cached here, so each read costs one native call and returns whatever the native
  /// getter gives at that moment.
  /// </summary>
  public static int LANBENIA_VENDOR_ID { get { return NanolibPINVOKE.LANBENIA_VENDOR_ID_get(); } } 
  /// <summary>
  /// A zero pointer yields null, so callers must check before use. Otherwise every read builds a
  /// new CanOpenNmtState, so two reads are never the same reference even if they wrap the same
  /// address. Compare their contents, not their references.
  /// </summary>
  public static CanOpenNmtState canOpenNmtState { get { global::System.IntPtr cPtr = NanolibPINVOKE.canOpenNmtState_get(); return (cPtr == global::System.IntPtr.Zero) ? null : new CanOpenNmtState(cPtr, false); } } 
  public static CanOpenNmtService canOpenNmtService { get { global::System.IntPtr cPtr = NanolibPINVOKE.canOpenNmtService_get(); return (cPtr == global::System.IntPtr.Zero) ? null : new CanOpenNmtService(cPtr, false); } } 
  public static EtherCATState EtherCATStates { get { global::System.IntPtr cPtr = NanolibPINVOKE.EtherCATStates_get(); return (cPtr == global::System.IntPtr.Zero) ? null : new EtherCATState(cPtr, false); } } 
  /// <summary>
  /// The bus hardware ID strings are properties backed by native calls, not compile-time constants,
  /// so they cannot be used as switch case labels. Compare them with string equality instead.
  /// </summary>
  public static string BUS_HARDWARE_ID_PROTOCOL_CANOPEN { get { return NanolibPINVOKE.BUS_HARDWARE_ID_PROTOCOL_CANOPEN_get(); } } 
  public static string BUS_HARDWARE_ID_IXXAT { get { return NanolibPINVOKE.BUS_HARDWARE_ID_IXXAT_get(); } } 
  public static string BUS_HARDWARE_ID_ZK_USB_CAN { get { return NanolibPINVOKE.BUS_HARDWARE_ID_ZK_USB_CAN_get(); } } 
  public static string BUS_HARDWARE_ID_PEAK { get { return NanolibPINVOKE.BUS_HARDWARE_ID_PEAK_get(); } } 
  public static string BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU { get { return NanolibPINVOKE.BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU_get(); } } 
  public static string BUS_HARDWARE_ID_SERIAL_PORT { get { return NanolibPINVOKE.BUS_HARDWARE_ID_SERIAL_PORT_get(); } } 
  public static string BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP { get { return NanolibPINVOKE.BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP_get(); } } 
  public static string BUS_HARDWARE_ID_PROTOCOL_MSC { get { return NanolibPINVOKE.BUS_HARDWARE_ID_PROTOCOL_MSC_get(); } } 
  public static string BUS_HARDWARE_ID_LANBENIA_VCP { get { return NanolibPINVOKE.BUS_HARDWARE_ID_LANBENIA_VCP_get(); } } 
  public static string BUS_HARDWARE_ID_USB_BUS { get { return NanolibPINVOKE.BUS_HARDWARE_ID_USB_BUS_get(); } } 
  public static string BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP { get { return NanolibPINVOKE.BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP_get(); } } 
  public static string BUS_HARDWARE_ID_NETWORK { get { return NanolibPINVOKE.BUS_HARDWARE_ID_NETWORK_get(); } } 
  public static string BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API { get { return NanolibPINVOKE.BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API_get(); } } 
  public static string BUS_HARDWARE_ID_PROTOCOL_ETHERCAT { get { return NanolibPINVOKE.BUS_HARDWARE_ID_PROTOCOL_ETHERCAT_get(); } } 
  /// <summary>
  /// The sixteen PCAN_USBBUS values are also fetched per read as ushort. Like the strings above,
  /// they cannot serve as case labels.
  /// </summary>
  public static ushort PCAN_USBBUS1 { get { return NanolibPINVOKE.PCAN_USBBUS1_get(); } } 
  public static ushort PCAN_USBBUS2 { get { return NanolibPINVOKE.PCAN_USBBUS2_get(); } } 
  public static ushort PCAN_USBBUS3 { get { return NanolibPINVOKE.PCAN_USBBUS3_get(); } } 
  public static ushort PCAN_USBBUS4 { get { return NanolibPINVOKE.PCAN_USBBUS4_get(); } } 
  public static ushort PCAN_USBBUS5 { get { return NanolibPINVOKE.PCAN_USBBUS5_get(); } } 
  public static ushort PCAN_USBBUS6 { get { return NanolibPINVOKE.PCAN_USBBUS6_get(); } } 
  public static ushort PCAN_USBBUS7 { get { return NanolibPINVOKE.PCAN_USBBUS7_get(); } } 
  public static ushort PCAN_USBBUS8 { get { return NanolibPINVOKE.PCAN_USBBUS8_get(); } } 
  public static ushort PCAN_USBBUS9 { get { return NanolibPINVOKE.PCAN_USBBUS9_get(); } } 
  public static ushort PCAN_USBBUS10 { get { return NanolibPINVOKE.PCAN_USBBUS10_get(); } } 
  public static ushort PCAN_USBBUS11 { get { return NanolibPINVOKE.PCAN_USBBUS11_get(); } } 
  public static ushort PCAN_USBBUS12 { get { return NanolibPINVOKE.PCAN_USBBUS12_get(); } } 
  public static ushort PCAN_USBBUS13 { get { return NanolibPINVOKE.PCAN_USBBUS13_get(); } } 
  public static ushort PCAN_USBBUS14 { get { return NanolibPINVOKE.PCAN_USBBUS14_get(); } } 
  public static ushort PCAN_USBBUS15 { get { return NanolibPINVOKE.PCAN_USBBUS15_get(); } } 
  public static ushort PCAN_USBBUS16 { get { return NanolibPINVOKE.PCAN_USBBUS16_get(); } } 
  /// <summary>
  /// Follows the same rule as the other pointer getters: null on a zero pointer, otherwise a new
  /// BusHwOptionsDefault on each read.
  /// </summary>
  public static BusHwOptionsDefault busHwOptionsDefaults { get { global::System.IntPtr cPtr = NanolibPINVOKE.busHwOptionsDefaults_get(); return (cPtr == global::System.IntPtr.Zero) ? null : new BusHwOptionsDefault(cPtr, false); } } 
  /// <summary>
  /// These readonly fields take their value from native code during static field initialization. If
  /// any of these calls throws there, a TypeInitializationException makes every later use of
  /// Nanolib fail, including the properties above.
  /// </summary>
  public static readonly int LOG_LEVEL_TRACE = NanolibPINVOKE.LOG_LEVEL_TRACE_get(); 
  public static readonly int LOG_LEVEL_DEBUG = NanolibPINVOKE.LOG_LEVEL_DEBUG_get(); 
  public static readonly int LOG_LEVEL_INFO = NanolibPINVOKE.LOG_LEVEL_INFO_get(); 
  public static readonly int LOG_LEVEL_WARN = NanolibPINVOKE.LOG_LEVEL_WARN_get(); 
  public static readonly int LOG_LEVEL_ERROR = NanolibPINVOKE.LOG_LEVEL_ERROR_get(); 
  public static readonly int LOG_LEVEL_CRITICAL = NanolibPINVOKE.LOG_LEVEL_CRITICAL_get(); 
  public static readonly int LOG_LEVEL_OFF = NanolibPINVOKE.LOG_LEVEL_OFF_get(); 
  /// <summary>
  /// Each call asks the native side for the accessor and wraps the pointer in a new
  /// NanoLibAccessor, passing false as the second constructor argument. A zero pointer returns
  /// null, so check the result before calling methods on it.
  /// </summary>
  public static NanoLibAccessor getNanoLibAccessor() {
    global::System.IntPtr cPtr = NanolibPINVOKE.getNanoLibAccessor();
    return (cPtr == global::System.IntPtr.Zero) ? null : new NanoLibAccessor(cPtr, false);
  }
}
}
