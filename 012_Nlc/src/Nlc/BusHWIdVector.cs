namespace Nlc {
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Native vector of bus hardware ids; elements read through the indexer are borrowed from the vector.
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

  public BusHWIdVector() : this(NanolibPINVOKE.new_BusHWIdVector__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies every element of c into a new native vector.
  /// </summary>
  public BusHWIdVector(IEnumerable<BusHardwareId> c) : this() {
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (BusHardwareId element in c) {
      this.Add(element);
    }
  }

  public int Count {
    get {
      return (int)NanolibPINVOKE.BusHWIdVector_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side.
  /// </summary>
  public BusHardwareId this[int index] {
    get {
      BusHardwareId ret = new BusHardwareId(NanolibPINVOKE.BusHWIdVector_getitem(swigCPtr, index), false);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(BusHardwareId x) {
    NanolibPINVOKE.BusHWIdVector_Add(swigCPtr, BusHardwareId.getCPtr(x));
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  public BusHardwareId[] ToArray() {
    BusHardwareId[] array = new BusHardwareId[Count];
    for (int i = 0; i < array.Length; i++) {
      array[i] = this[i];
    }
    return array;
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
