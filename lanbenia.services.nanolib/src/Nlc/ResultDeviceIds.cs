namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a call that returns device ids, such as a bus scan.
/// </summary>
public class ResultDeviceIds : Result {
  private HandleRef swigCPtr;

  internal ResultDeviceIds(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultDeviceIds_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultDeviceIds obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultDeviceIds(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Returns a copy that the caller owns.
  /// </summary>
  public DeviceIdVector getResult() {
    return new DeviceIdVector(NanolibPINVOKE.ResultDeviceIds_getResult(swigCPtr), true);
  }
}

}
