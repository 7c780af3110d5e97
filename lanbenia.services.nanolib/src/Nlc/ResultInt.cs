/*
 * Carries a numeric outcome together with the inherited error state. Disposal deletes the native
 * result through the derived pointer, after which the base only zeroes its handle.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a call that returns a number.
/// </summary>
public class ResultInt : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// The converted pointer goes to the base and the original is kept here, both naming one native
  /// result.
  /// </summary>
  internal ResultInt(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultInt_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultInt obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultInt(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Returns a signed 64-bit value, read from the native result on each call.
  /// </summary>
  public long getResult() {
    return NanolibPINVOKE.ResultInt_getResult(swigCPtr);
  }
}

}
