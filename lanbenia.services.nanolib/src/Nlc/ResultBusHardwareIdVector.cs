/*
 * Holds the result of listing bus hardware, reachable both as its own type and as a Result for
 * error checks. Disposal deletes it through the derived pointer. getResult returns a BusHWIdVector
 * that the caller disposes separately.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of listing the available bus hardware.
/// </summary>
public class ResultBusHardwareIdVector : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// The upcast pointer feeds the base, so hasError and getError query the same native result.
  /// </summary>
  internal ResultBusHardwareIdVector(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultBusHwIds_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultBusHardwareIdVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultBusHwIds(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Runs after the derived delete. The shared flag is already cleared, so the base only zeroes
      // its handle.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Returns a copy that the caller owns.
  /// </summary>
  public BusHWIdVector getResult() {
    return new BusHWIdVector(NanolibPINVOKE.ResultBusHwIds_getResult(swigCPtr), true);
  }
}

}
