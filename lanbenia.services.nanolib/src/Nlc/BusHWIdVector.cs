namespace Nlc {
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Native vector of bus hardware ids.
/// </summary>
public class BusHWIdVector : IDisposable, IEnumerable<BusHardwareId> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal BusHWIdVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(BusHWIdVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~BusHWIdVector() {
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
          NanolibPINVOKE.delete_BusHWIdVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public int Count {
    get {
      return (int)NanolibPINVOKE.BusHWIdVector_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side. Elements are borrowed from the vector.
  /// </summary>
  public BusHardwareId this[int index] {
    get {
      BusHardwareId ret = new BusHardwareId(NanolibPINVOKE.BusHWIdVector_getitem(swigCPtr, index), false);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  /// <summary>
  /// Walks the elements by index, reading the size anew on each step.
  /// </summary>
  public IEnumerator<BusHardwareId> GetEnumerator() {
    for (int i = 0; i < Count; i++) {
      yield return this[i];
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }
}

}
