/*
 * Carries a string outcome together with the inherited error state. Disposal frees the native
 * result once, through the derived pointer.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a call that returns a string.
/// </summary>
public class ResultString : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base keeps the upcast pointer for the error queries.
  /// </summary>
  internal ResultString(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultString_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultString obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultString(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Each call returns a new managed string marshalled from native memory, so it stays usable after
  /// this result is disposed.
  /// </summary>
  public string getResult() {
    return NanolibPINVOKE.ResultString_getResult(swigCPtr);
  }
}

}
