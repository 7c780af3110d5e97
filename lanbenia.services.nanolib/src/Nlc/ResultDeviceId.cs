namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a call that returns a device id.
/// </summary>
public class ResultDeviceId : Result {
  private HandleRef swigCPtr;

  internal ResultDeviceId(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultDeviceId_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultDeviceId obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultDeviceId(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Returns a copy that the caller owns.
  /// </summary>
  public DeviceId getResult() {
    return new DeviceId(NanolibPINVOKE.ResultDeviceId_getResult(swigCPtr), true);
  }
}

}
