/*
 * Wraps a native object that exposes no members here. The public constructor creates and owns it,
 * while the internal constructor can wrap a borrowed pointer. Dispose releases it through
 * delete_EtherCATState only when owned, and the finalizer makes the same call with disposing
 * false.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// EtherCAT state names.
/// </summary>
public class EtherCATState : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal EtherCATState(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(EtherCATState obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~EtherCATState() {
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
          NanolibPINVOKE.delete_EtherCATState(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public EtherCATState() : this(NanolibPINVOKE.new_EtherCATState(), true) {
  }
}

}
