/*
 * Carries the outcome of scanProfinetDevices: the error state through Result and the found devices
 * through getResult. The vector from getResult belongs to the caller. It can be walked after this
 * result is disposed and must be disposed itself.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a PROFINET DCP scan.
/// </summary>
public class ResultProfinetDevices : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the upcast pointer, so the error queries and getResult act on one native
  /// result.
  /// </summary>
  internal ResultProfinetDevices(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultProfinetDevices_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultProfinetDevices obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultProfinetDevices(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Called last, once the flag is cleared, so the base only zeroes its handle.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Returns a copy that the caller owns.
  /// </summary>
  public ProfinetDeviceVector getResult() {
    return new ProfinetDeviceVector(NanolibPINVOKE.ResultProfinetDevices_getResult(swigCPtr), true);
  }
}

}
