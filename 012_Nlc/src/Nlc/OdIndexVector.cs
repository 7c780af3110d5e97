namespace Nlc {
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Native vector of object dictionary addresses.
/// </summary>
public class OdIndexVector : IDisposable, IEnumerable<OdIndex> {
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
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_OdIndexVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public OdIndexVector() : this(NanolibPINVOKE.new_OdIndexVector__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies every element of c into a new native vector.
  /// </summary>
  public OdIndexVector(IEnumerable<OdIndex> c) : this() {
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (OdIndex element in c) {
      this.Add(element);
    }
  }

  public int Count {
    get {
      return (int)NanolibPINVOKE.OdIndexVector_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side.
  /// </summary>
  public OdIndex this[int index] {
    get {
      OdIndex ret = NanolibPINVOKE.OdIndexVector_getitemcopy(swigCPtr, index);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(OdIndex x) {
    NanolibPINVOKE.OdIndexVector_Add(swigCPtr, ref x);
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  public OdIndex[] ToArray() {
    OdIndex[] array = new OdIndex[Count];
    for (int i = 0; i < array.Length; i++) {
      array[i] = this[i];
    }
    return array;
  }

  /// <summary>
  /// Walks the elements by index, reading the size anew on each step.
  /// </summary>
  public IEnumerator<OdIndex> GetEnumerator() {
    for (int i = 0; i < Count; i++) {
      yield return this[i];
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }

  /// <summary>
  /// Creates an empty vector with room for capacity elements.
  /// </summary>
  public OdIndexVector(int capacity) : this(NanolibPINVOKE.new_OdIndexVector__SWIG_2(capacity), true) {
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }
}

}
