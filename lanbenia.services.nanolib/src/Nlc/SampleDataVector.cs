namespace Nlc {
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Native vector of sample blocks.
/// </summary>
public class SampleDataVector : IDisposable, IEnumerable<SampleData> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SampleDataVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SampleDataVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SampleDataVector() {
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
          NanolibPINVOKE.delete_SampleDataVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public int Count {
    get {
      return (int)NanolibPINVOKE.SampleDataVector_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side. Elements are borrowed from the vector.
  /// </summary>
  public SampleData this[int index] {
    get {
      SampleData ret = new SampleData(NanolibPINVOKE.SampleDataVector_getitem(swigCPtr, index), false);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  /// <summary>
  /// Walks the elements by index, reading the size anew on each step.
  /// </summary>
  public IEnumerator<SampleData> GetEnumerator() {
    for (int i = 0; i < Count; i++) {
      yield return this[i];
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }
}

}
