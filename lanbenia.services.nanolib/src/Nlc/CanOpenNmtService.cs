/*
 * Wraps a native object whose string properties, START and PRE_OPERATIONAL, give NMT service
 * names, read through NanolibPINVOKE with the held pointer. Only the public constructor makes an
 * owning wrapper; the internal one takes the ownership flag from its caller.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// CANopen NMT service names.
/// </summary>
public class CanOpenNmtService : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal CanOpenNmtService(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CanOpenNmtService obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CanOpenNmtService() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        // Clearing the flag before the delete call keeps a repeated or finalizer-run Dispose from
        // releasing the native object twice.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_CanOpenNmtService(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string START {
    get {
      return NanolibPINVOKE.CanOpenNmtService_START_get(swigCPtr);
    }
  }

  public string PRE_OPERATIONAL {
    get {
      return NanolibPINVOKE.CanOpenNmtService_PRE_OPERATIONAL_get(swigCPtr);
    }
  }

  public CanOpenNmtService() : this(NanolibPINVOKE.new_CanOpenNmtService(), true) {
  }
}

}
