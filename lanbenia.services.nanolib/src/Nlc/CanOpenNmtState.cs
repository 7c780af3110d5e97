/*
 * Wraps a native object that exposes no members here. It only pairs a native pointer with an
 * ownership flag. Dispose, run directly or from the finalizer, releases the object through
 * delete_CanOpenNmtState when the wrapper owns it.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// CANopen NMT state names.
/// </summary>
public class CanOpenNmtState : IDisposable {
  /// <summary>
  /// Reset to a zero HandleRef after disposal, which is what makes later Dispose calls do nothing.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal CanOpenNmtState(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CanOpenNmtState obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CanOpenNmtState() {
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
          NanolibPINVOKE.delete_CanOpenNmtState(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public CanOpenNmtState() : this(NanolibPINVOKE.new_CanOpenNmtState(), true) {
  }
}

}
