/*
 * Wraps a native byte sequence that is read through Count and an indexer. There is no public
 * constructor and no setter, so instances come only from the internal constructor with a pointer
 * and an ownership flag supplied by other wrapper code.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native six-byte MAC address of a PROFINET device.
/// </summary>
public class MacAddress : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal MacAddress(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MacAddress obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~MacAddress() {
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
          NanolibPINVOKE.delete_MacAddress(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public int Count {
    get {
      // The native size is cast to int before it is returned.
      return (int)NanolibPINVOKE.MacAddress_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side.
  /// </summary>
  public byte this[int index] {
    get {
      // The byte is copied out by value. The pending-exception check after the call makes an error
      // reported for a bad index throw here.
      byte ret = NanolibPINVOKE.MacAddress_getitemcopy(swigCPtr, index);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }
}

}
