/*
 * Wraps a native object that exposes three read-only parity strings, each fetched from native code
 * on every read; the public constructor owns its native object, and Dispose or the finalizer
 * deletes it once.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Names the parity values that the serial parity option accepts.
/// </summary>
public class SerialParity : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SerialParity(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SerialParity obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SerialParity() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        // Clearing ownership before the native delete, and zeroing the handle afterwards, stops a
        // repeated Dispose or a later finalizer from deleting twice.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_SerialParity(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string NONE {
    get {
      return NanolibPINVOKE.SerialParity_NONE_get(swigCPtr);
    }
  }

  public string ODD {
    get {
      return NanolibPINVOKE.SerialParity_ODD_get(swigCPtr);
    }
  }

  public string EVEN {
    get {
      return NanolibPINVOKE.SerialParity_EVEN_get(swigCPtr);
    }
  }

  public SerialParity() : this(NanolibPINVOKE.new_SerialParity(), true) {
  }
}

}
