namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Base of every result a NanoLib call returns: tells whether the call failed, and why.
/// </summary>
public class Result : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Result(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Result obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Result() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_Result(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public bool hasError() {
    return NanolibPINVOKE.Result_hasError(swigCPtr);
  }

  public string getError() {
    return NanolibPINVOKE.Result_getError(swigCPtr);
  }

  public NlcErrorCode getErrorCode() {
    return (NlcErrorCode)NanolibPINVOKE.Result_getErrorCode(swigCPtr);
  }

  /// <summary>
  /// The code reported by the bus protocol itself, such as an SDO abort code.
  /// </summary>
  public uint getExErrorCode() {
    return NanolibPINVOKE.Result_getExErrorCode(swigCPtr);
  }
}

}
