/*
 * Carries the outcome of a connection state query: Result supplies the error queries, and
 * getResult reads the state value. The derived Dispose deletes the object, then lets the base zero
 * its own handle without deleting again.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a connection state query.
/// </summary>
public class ResultConnectionState : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// Same upcast pattern as the other results: the base receives the converted pointer and this
  /// class keeps the original.
  /// </summary>
  internal ResultConnectionState(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultConnectionState_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultConnectionState obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultConnectionState(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DeviceConnectionStateInfo getResult() {
    // The native int is cast to DeviceConnectionStateInfo with no range check, so an undefined
    // value passes through as a bare numeric enum value.
    return (DeviceConnectionStateInfo)NanolibPINVOKE.ResultConnectionState_getResult(swigCPtr);
  }
}

}
