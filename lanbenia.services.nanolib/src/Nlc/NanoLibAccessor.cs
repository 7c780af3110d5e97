/*
 * Forwards each call to a native accessor through NanolibPINVOKE. Each result is wrapped in a
 * Result object created with ownership, so the caller disposes it. addDevice yields the
 * DeviceHandle that the device methods take. Every method that takes a BusHardwareId, DeviceId,
 * ByteVector or string checks SWIGPendingException after the native call and throws what it holds;
 * the other methods do not check it. getProfinetDCP and getSamplerInterface are the only calls
 * whose returned wrappers do not own their native object.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The entry to NanoLib: bus hardware, devices, object access, uploads, PROFINET DCP and the
/// sampler. Obtained from Nanolib.getNanoLibAccessor; the native accessor lives as long as the
/// library, so the wrapper never deletes it. Calls are to be synchronized by the caller.
/// </summary>
public class NanoLibAccessor : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Set by whoever calls the internal constructor. With false, Dispose only zeroes the handle and
  /// never calls delete_NanoLibAccessor.
  /// </summary>
  protected bool swigCMemOwn;

  internal NanoLibAccessor(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(NanoLibAccessor obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~NanoLibAccessor() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_NanoLibAccessor(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public void setLoggingLevel(LogLevel level) {
    // LogLevel is passed as its underlying int, and no pending-exception check follows.
    NanolibPINVOKE.NanoLibAccessor_setLoggingLevel(swigCPtr, (int)level);
  }

  /// <summary>
  /// Native code calls callback for every log message of logModule until unsetLoggingCallback;
  /// the callback has to stay alive until then.
  /// </summary>
  public void setLoggingCallback(NlcLoggingCallback callback, LogModule logModule) {
    // A null callback reaches native code as a zero pointer through getCPtr. No pending-exception
    // check follows, unlike scanDevices, which also takes a callback.
    NanolibPINVOKE.NanoLibAccessor_setLoggingCallback(swigCPtr, NlcLoggingCallback.getCPtr(callback), (int)logModule);
  }

  public void unsetLoggingCallback() {
    NanolibPINVOKE.NanoLibAccessor_unsetLoggingCallback(swigCPtr);
  }

  public ResultBusHardwareIdVector listAvailableBusHardware() {
    // Takes no wrapper argument, so only the returned result, owned by its new wrapper, reports
    // how the listing went.
    ResultBusHardwareIdVector ret = new ResultBusHardwareIdVector(NanolibPINVOKE.NanoLibAccessor_listAvailableBusHardware(swigCPtr), true);
    return ret;
  }

  public ResultVoid openBusHardwareWithProtocol(BusHardwareId busHwId, BusHardwareOptions busHwOpt) {
    // Both arguments cross as HandleRefs. The HandleRefs keep the wrappers reachable until the
    // native call returns, so the caller must only avoid disposing them before then.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_openBusHardwareWithProtocol(swigCPtr, BusHardwareId.getCPtr(busHwId), BusHardwareOptions.getCPtr(busHwOpt)), true);
    // The throw comes after ret is built, so on an error the ResultVoid is never returned and is
    // left to its finalizer.
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid closeBusHardware(BusHardwareId busHwId) {
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_closeBusHardware(swigCPtr, BusHardwareId.getCPtr(busHwId)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid setBusState(BusHardwareId busHwId, string state) {
    // state is marshaled as a string. Any error native code reports while handling it surfaces
    // through the check below.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_setBusState(swigCPtr, BusHardwareId.getCPtr(busHwId), state), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Blocks until the scan ends; callback is called from within this call.
  /// </summary>
  public ResultDeviceIds scanDevices(BusHardwareId busHwId, NlcScanBusCallback callback) {
    // A null callback crosses as a zero pointer. The returned ResultDeviceIds owns its native
    // result.
    ResultDeviceIds ret = new ResultDeviceIds(NanolibPINVOKE.NanoLibAccessor_scanDevices(swigCPtr, BusHardwareId.getCPtr(busHwId), NlcScanBusCallback.getCPtr(callback)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultDeviceHandle addDevice(DeviceId deviceId) {
    // The DeviceHandle inside this result is the key that removeDevice, connectDevice and the
    // device methods below take.
    ResultDeviceHandle ret = new ResultDeviceHandle(NanolibPINVOKE.NanoLibAccessor_addDevice(swigCPtr, DeviceId.getCPtr(deviceId)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid removeDevice(DeviceHandle deviceHandle) {
    // DeviceHandle is a struct passed by value, so there is no wrapper to null-check here, and no
    // pending-exception check follows.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_removeDevice(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultVoid connectDevice(DeviceHandle deviceHandle) {
    // Like removeDevice, this method reports only through the returned ResultVoid.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_connectDevice(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultVoid disconnectDevice(DeviceHandle deviceHandle) {
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_disconnectDevice(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultDeviceId getDeviceId(DeviceHandle deviceHandle) {
    // Returns the id as a ResultDeviceId owned by the caller.
    ResultDeviceId ret = new ResultDeviceId(NanolibPINVOKE.NanoLibAccessor_getDeviceId(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultInt getDeviceVendorId(DeviceHandle deviceHandle) {
    ResultInt ret = new ResultInt(NanolibPINVOKE.NanoLibAccessor_getDeviceVendorId(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultInt getDeviceProductCode(DeviceHandle deviceHandle) {
    ResultInt ret = new ResultInt(NanolibPINVOKE.NanoLibAccessor_getDeviceProductCode(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultString getDeviceName(DeviceHandle deviceHandle) {
    ResultString ret = new ResultString(NanolibPINVOKE.NanoLibAccessor_getDeviceName(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultString getDeviceHardwareVersion(DeviceHandle deviceHandle) {
    ResultString ret = new ResultString(NanolibPINVOKE.NanoLibAccessor_getDeviceHardwareVersion(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultString getDeviceFirmwareBuildId(DeviceHandle deviceHandle) {
    ResultString ret = new ResultString(NanolibPINVOKE.NanoLibAccessor_getDeviceFirmwareBuildId(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultString getDeviceBootloaderBuildId(DeviceHandle deviceHandle) {
    ResultString ret = new ResultString(NanolibPINVOKE.NanoLibAccessor_getDeviceBootloaderBuildId(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultString getDeviceSerialNumber(DeviceHandle deviceHandle) {
    ResultString ret = new ResultString(NanolibPINVOKE.NanoLibAccessor_getDeviceSerialNumber(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultArrayByte getDeviceUid(DeviceHandle deviceHandle) {
    // The UID comes back as a byte array result, not as a string like the other identity getters.
    ResultArrayByte ret = new ResultArrayByte(NanolibPINVOKE.NanoLibAccessor_getDeviceUid(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultInt getDeviceBootloaderVersion(DeviceHandle deviceHandle) {
    ResultInt ret = new ResultInt(NanolibPINVOKE.NanoLibAccessor_getDeviceBootloaderVersion(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultInt getDeviceHardwareGroup(DeviceHandle deviceHandle) {
    ResultInt ret = new ResultInt(NanolibPINVOKE.NanoLibAccessor_getDeviceHardwareGroup(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultConnectionState getConnectionState(DeviceHandle deviceHandle) {
    // getConnectionState and checkConnectionState share the same argument and result type; each
    // makes its own native call.
    ResultConnectionState ret = new ResultConnectionState(NanolibPINVOKE.NanoLibAccessor_getConnectionState(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultConnectionState checkConnectionState(DeviceHandle deviceHandle) {
    ResultConnectionState ret = new ResultConnectionState(NanolibPINVOKE.NanoLibAccessor_checkConnectionState(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultString getDeviceState(DeviceHandle deviceHandle) {
    ResultString ret = new ResultString(NanolibPINVOKE.NanoLibAccessor_getDeviceState(swigCPtr, deviceHandle), true);
    return ret;
  }

  public ResultVoid setDeviceState(DeviceHandle deviceHandle, string state) {
    // Among the methods that take a DeviceHandle, this one, writeBytes and the upload methods
    // check SWIGPendingException, because each also passes a string or ByteVector.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_setDeviceState(swigCPtr, deviceHandle, state), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultInt readNumber(DeviceHandle deviceHandle, OdIndex odIndex) {
    // odIndex is passed straight through, with no pending-exception check, unlike writeBytes.
    ResultInt ret = new ResultInt(NanolibPINVOKE.NanoLibAccessor_readNumber(swigCPtr, deviceHandle, odIndex), true);
    return ret;
  }

  public ResultString readString(DeviceHandle deviceHandle, OdIndex odIndex) {
    ResultString ret = new ResultString(NanolibPINVOKE.NanoLibAccessor_readString(swigCPtr, deviceHandle, odIndex), true);
    return ret;
  }

  public ResultArrayByte readBytes(DeviceHandle deviceHandle, OdIndex odIndex) {
    ResultArrayByte ret = new ResultArrayByte(NanolibPINVOKE.NanoLibAccessor_readBytes(swigCPtr, deviceHandle, odIndex), true);
    return ret;
  }

  public ResultVoid writeNumber(DeviceHandle deviceHandle, long value, OdIndex odIndex, uint bitLength) {
    // value is always a long, whatever the object's width, and bitLength travels alongside it in
    // the same native call.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_writeNumber(swigCPtr, deviceHandle, value, odIndex, bitLength), true);
    return ret;
  }

  public ResultVoid writeBytes(DeviceHandle deviceHandle, ByteVector data, OdIndex odIndex) {
    // data crosses as a pointer to the native ByteVector; a null data becomes a zero pointer, and
    // any error reported is thrown below.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_writeBytes(swigCPtr, deviceHandle, ByteVector.getCPtr(data), odIndex), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// callback (may be null) receives the transfer progress from within this call.
  /// </summary>
  public ResultVoid uploadFirmware(DeviceHandle deviceHandle, ByteVector fwData, NlcDataTransferCallback callback) {
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_uploadFirmware(swigCPtr, deviceHandle, ByteVector.getCPtr(fwData), NlcDataTransferCallback.getCPtr(callback)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid uploadBootloader(DeviceHandle deviceHandle, ByteVector btData, NlcDataTransferCallback callback) {
    // Takes one bootloader image and a callback, and is handled the same way as uploadFirmware.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_uploadBootloader(swigCPtr, deviceHandle, ByteVector.getCPtr(btData), NlcDataTransferCallback.getCPtr(callback)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid uploadBootloaderFirmware(DeviceHandle deviceHandle, ByteVector btData, ByteVector fwData, NlcDataTransferCallback callback) {
    // btData comes before fwData in the argument list. Both are ByteVector, so a swapped call
    // still compiles.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_uploadBootloaderFirmware(swigCPtr, deviceHandle, ByteVector.getCPtr(btData), ByteVector.getCPtr(fwData), NlcDataTransferCallback.getCPtr(callback)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid uploadNanoJ(DeviceHandle deviceHandle, ByteVector vmmData, NlcDataTransferCallback callback) {
    // vmmData is passed the same way as the other upload images, followed by the same
    // pending-exception check.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.NanoLibAccessor_uploadNanoJ(swigCPtr, deviceHandle, ByteVector.getCPtr(vmmData), NlcDataTransferCallback.getCPtr(callback)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Borrowed: the service lives as long as the accessor.
  /// </summary>
  public ProfinetDCP getProfinetDCP() {
    // No zero-pointer test is made here, unlike the CanBus table getters; the pointer is wrapped
    // as returned.
    return new ProfinetDCP(NanolibPINVOKE.NanoLibAccessor_getProfinetDCP(swigCPtr), false);
  }

  /// <summary>
  /// Borrowed: the sampler interface lives as long as the accessor.
  /// </summary>
  public SamplerInterface getSamplerInterface() {
    // Each call makes a new non-owning wrapper over the returned pointer.
    return new SamplerInterface(NanolibPINVOKE.NanoLibAccessor_getSamplerInterface(swigCPtr), false);
  }
}

}
