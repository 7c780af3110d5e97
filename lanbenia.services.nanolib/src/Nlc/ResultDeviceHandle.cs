/*
 * Carries the outcome of adding a device, with error queries inherited from Result and the new
 * handle read by getResult. Disposal deletes the native result once, through the derived pointer.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of adding a device.
/// </summary>
public class ResultDeviceHandle : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the upcast pointer for the error queries, while this class keeps the original
  /// pointer for getResult and delete.
  /// </summary>
  internal ResultDeviceHandle(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultDeviceHandle_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultDeviceHandle obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultDeviceHandle(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DeviceHandle getResult() {
    // The DeviceHandle comes straight from the native call. No wrapper with an ownership flag is
    // built here.
    return NanolibPINVOKE.ResultDeviceHandle_getResult(swigCPtr);
  }
}

}
