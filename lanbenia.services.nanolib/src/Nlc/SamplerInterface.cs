/*
 * Wraps a native sampler object behind a HandleRef and forwards each call, together with a device
 * handle, to the native library through NanolibPINVOKE. Every call wraps the returned native
 * result in a new result object built with the owning flag set to true. Dispose and the finalizer
 * share one path that deletes the native sampler only when this wrapper owns it. It then zeroes
 * the pointer, so later disposal does nothing.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Sampler of the devices; obtained from NanoLibAccessor.getSamplerInterface and borrowed.
/// </summary>
public class SamplerInterface : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable while a native call that takes swigCPtr runs, so the
  /// finalizer cannot delete the object in the middle of that call.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SamplerInterface(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SamplerInterface obj) {
    // A null wrapper reaches native code as a zero pointer instead of throwing a
    // NullReferenceException here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SamplerInterface() {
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
          // Clearing the flag before the delete and zeroing the handle after it make a second
          // Dispose, or the finalizer after Dispose, do nothing instead of deleting twice.
          swigCMemOwn = false;
          NanolibPINVOKE.delete_SamplerInterface(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ResultVoid configure(DeviceHandle deviceHandle, SamplerConfiguration samplerConfiguration) {
    return new ResultVoid(NanolibPINVOKE.SamplerInterface_configure(swigCPtr, deviceHandle, SamplerConfiguration.getCPtr(samplerConfiguration)), true);
  }

  /// <summary>
  /// samplerNotify may be null; when given, it is called from native code while the sampler runs
  /// and has to stay alive until the sampler stops.
  /// </summary>
  public ResultVoid start(DeviceHandle deviceHandle, SamplerNotify samplerNotify, long applicationData) {
    return new ResultVoid(NanolibPINVOKE.SamplerInterface_start(swigCPtr, deviceHandle, SamplerNotify.getCPtr(samplerNotify), applicationData), true);
  }

  public ResultSampleDataArray getData(DeviceHandle deviceHandle) {
    return new ResultSampleDataArray(NanolibPINVOKE.SamplerInterface_getData(swigCPtr, deviceHandle), true);
  }

  public ResultVoid stop(DeviceHandle deviceHandle) {
    return new ResultVoid(NanolibPINVOKE.SamplerInterface_stop(swigCPtr, deviceHandle), true);
  }

  public ResultSamplerState getState(DeviceHandle deviceHandle) {
    return new ResultSamplerState(NanolibPINVOKE.SamplerInterface_getState(swigCPtr, deviceHandle), true);
  }

  public ResultVoid getLastError(DeviceHandle deviceHandle) {
    return new ResultVoid(NanolibPINVOKE.SamplerInterface_getLastError(swigCPtr, deviceHandle), true);
  }
}

}
