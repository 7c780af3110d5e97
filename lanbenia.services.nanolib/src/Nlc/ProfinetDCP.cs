/*
 * Exposes PROFINET DCP operations on one bus hardware interface: checking the service, scanning
 * for devices, and setting up, resetting, blinking or validating the IP of one device. Each method
 * passes its arguments' native handles and wraps the returned pointer in an owned result that the
 * caller must dispose. It then rethrows any exception the native side left pending. The outcome of
 * a call is read from the result with hasError and getError.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// PROFINET discovery and configuration service; obtained from NanoLibAccessor.getProfinetDCP and borrowed.
/// </summary>
public class ProfinetDCP : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// When false, Dispose only zeroes the handle and leaves the native service alive.
  /// </summary>
  protected bool swigCMemOwn;

  internal ProfinetDCP(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ProfinetDCP obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ProfinetDCP() {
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
          NanolibPINVOKE.delete_ProfinetDCP(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ResultVoid isServiceAvailable(BusHardwareId busHardwareId) {
    // A null busHardwareId reaches native code as a zero handle through getCPtr.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.ProfinetDCP_isServiceAvailable(swigCPtr, BusHardwareId.getCPtr(busHardwareId)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultProfinetDevices scanProfinetDevices(BusHardwareId busHardwareId) {
    // Disposing the returned result does not free the devices that getResult hands out, because
    // that vector is owned and disposed on its own.
    ResultProfinetDevices ret = new ResultProfinetDevices(NanolibPINVOKE.ProfinetDCP_scanProfinetDevices(swigCPtr, BusHardwareId.getCPtr(busHardwareId)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid setupProfinetDevice(BusHardwareId busHardwareId, ProfinetDevice profinetDevice, bool savePermanent) {
    // savePermanent is passed through unchanged as a native bool.
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.ProfinetDCP_setupProfinetDevice(swigCPtr, BusHardwareId.getCPtr(busHardwareId), ProfinetDevice.getCPtr(profinetDevice), savePermanent), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid resetProfinetDevice(BusHardwareId busHardwareId, ProfinetDevice profinetDevice) {
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.ProfinetDCP_resetProfinetDevice(swigCPtr, BusHardwareId.getCPtr(busHardwareId), ProfinetDevice.getCPtr(profinetDevice)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Like the neighbouring device calls, this takes the device by handle, so a disposed
  /// ProfinetDevice arrives as a zero handle.
  /// </summary>
  public ResultVoid blinkProfinetDevice(BusHardwareId busHardwareId, ProfinetDevice profinetDevice) {
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.ProfinetDCP_blinkProfinetDevice(swigCPtr, BusHardwareId.getCPtr(busHardwareId), ProfinetDevice.getCPtr(profinetDevice)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ResultVoid validateProfinetDeviceIp(BusHardwareId busHardwareId, ProfinetDevice profinetDevice) {
    ResultVoid ret = new ResultVoid(NanolibPINVOKE.ProfinetDCP_validateProfinetDeviceIp(swigCPtr, BusHardwareId.getCPtr(busHardwareId), ProfinetDevice.getCPtr(profinetDevice)), true);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

}
