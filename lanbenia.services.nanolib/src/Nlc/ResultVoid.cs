namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a call that returns no value.
/// </summary>
public class ResultVoid : Result {
  private HandleRef swigCPtr;

  internal ResultVoid(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultVoid_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultVoid obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultVoid(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ResultVoid() : this(NanolibPINVOKE.new_ResultVoid__SWIG_0(), true) {
  }

  /// <summary>
  /// A result carrying errorString as its error, so hasError() is true.
  /// </summary>
  public ResultVoid(string errorString) : this(NanolibPINVOKE.new_ResultVoid__SWIG_1(errorString), true) {
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }
}

}
