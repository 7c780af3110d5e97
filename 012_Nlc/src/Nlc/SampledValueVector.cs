namespace Nlc {
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Native vector of sampled values; elements read through the indexer are borrowed from the vector.
/// </summary>
public class SampledValueVector : IDisposable, IEnumerable<SampledValue> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SampledValueVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SampledValueVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SampledValueVector() {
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
          NanolibPINVOKE.delete_SampledValueVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SampledValueVector() : this(NanolibPINVOKE.new_SampledValueVector__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies every element of c into a new native vector.
  /// </summary>
  public SampledValueVector(IEnumerable<SampledValue> c) : this() {
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (SampledValue element in c) {
      this.Add(element);
    }
  }

  public int Count {
    get {
      return (int)NanolibPINVOKE.SampledValueVector_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side.
  /// </summary>
  public SampledValue this[int index] {
    get {
      SampledValue ret = new SampledValue(NanolibPINVOKE.SampledValueVector_getitem(swigCPtr, index), false);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(SampledValue x) {
    NanolibPINVOKE.SampledValueVector_Add(swigCPtr, SampledValue.getCPtr(x));
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  public SampledValue[] ToArray() {
    SampledValue[] array = new SampledValue[Count];
    for (int i = 0; i < array.Length; i++) {
      array[i] = this[i];
    }
    return array;
  }

  /// <summary>
  /// Walks the elements by index, reading the size anew on each step.
  /// </summary>
  public IEnumerator<SampledValue> GetEnumerator() {
    for (int i = 0; i < Count; i++) {
      yield return this[i];
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }
}

}
