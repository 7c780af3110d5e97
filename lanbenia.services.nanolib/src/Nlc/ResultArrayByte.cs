/*
 * Wraps a native byte result both through its own handle and, through the base class, as a Result
 * for the error queries. Disposal frees it once through the derived pointer. getResult hands the
 * bytes out as a separate vector.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a call that returns bytes.
/// </summary>
public class ResultArrayByte : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// The pointer is converted with ResultArrayByte_SWIGUpcast before it reaches the base
  /// constructor, which keeps its own handle for hasError and getError.
  /// </summary>
  internal ResultArrayByte(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultArrayByte_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultArrayByte obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultArrayByte(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // swigCMemOwn is already false here, so the base call only zeroes its handle and does not
      // delete the object a second time.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Returns a copy that the caller owns.
  /// </summary>
  public ByteVector getResult() {
    return new ByteVector(NanolibPINVOKE.ResultArrayByte_getResult(swigCPtr), true);
  }
}

}
