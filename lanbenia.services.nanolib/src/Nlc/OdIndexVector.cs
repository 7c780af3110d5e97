/*
 * Holds a native vector of object dictionary addresses through a handle and an ownership flag. The
 * public constructor creates storage this wrapper owns and frees on Dispose or finalization. A
 * wrapper built from an existing pointer with cMemoryOwn false only views storage owned elsewhere.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native vector of object dictionary addresses.
/// </summary>
public class OdIndexVector : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OdIndexVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OdIndexVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OdIndexVector() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zeroed handle marks a disposed wrapper, so repeat calls do nothing. The flag is cleared
      // before the delete, so the native delete runs at most once.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_OdIndexVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public void Add(OdIndex x) {
    // x is passed by reference to native code. A native failure is recorded rather than thrown, so
    // the next line rethrows it.
    NanolibPINVOKE.OdIndexVector_Add(swigCPtr, ref x);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Creates an empty vector with room for capacity elements.
  /// </summary>
  public OdIndexVector(int capacity) : this(NanolibPINVOKE.new_OdIndexVector__SWIG_2(capacity), true) {
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }
}

}
