/*
 * Gives read-only indexed access to a native vector of sampled values, fetching the size and each
 * element from native code on every access. It has neither Add nor an enumerator, so callers loop
 * from 0 to Count - 1 over the indexer.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native vector of sampled values.
/// </summary>
public class SampledValueVector : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper must delete the native vector. Wrappers from
  /// SampleData.sampledValues pass false.
  /// </summary>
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

  public int Count {
    get {
      // Fetched anew on each access. An empty vector gives 0, so an index loop does not run.
      return (int)NanolibPINVOKE.SampledValueVector_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side. Elements are borrowed from the vector.
  /// </summary>
  public SampledValue this[int index] {
    get {
      // Each call builds a new non-owning wrapper, so two reads of one index give two objects over
      // the same native element.
      SampledValue ret = new SampledValue(NanolibPINVOKE.SampledValueVector_getitem(swigCPtr, index), false);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }
}

}
