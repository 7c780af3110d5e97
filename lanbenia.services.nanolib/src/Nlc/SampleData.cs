/*
 * Represents one sampler iteration as a native struct with an iteration number and a vector of
 * sampled values, both reached straight through native calls. Instances taken from a
 * SampleDataVector are views, and the sampledValues getter returns a further view into this block.
 * None of them may be used after the owning vector is disposed.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// One block of sampled values of one sampler iteration.
/// </summary>
public class SampleData : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn false marks a view, and Dispose then only zeroes the handle.
  /// </summary>
  internal SampleData(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SampleData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SampleData() {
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
          NanolibPINVOKE.delete_SampleData(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Unsigned 64-bit counter, taken as is from the native block.
  /// </summary>
  public ulong iterationNumber {
    set {
      NanolibPINVOKE.SampleData_iterationNumber_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.SampleData_iterationNumber_get(swigCPtr);
    }
  }

  public SampledValueVector sampledValues {
    set {
      // Passes the given vector's handle to the native setter, or a zero handle for null.
      NanolibPINVOKE.SampleData_sampledValues_set(swigCPtr, SampledValueVector.getCPtr(value));
    }
    get {
      IntPtr cPtr = NanolibPINVOKE.SampleData_sampledValues_get(swigCPtr);
      // A zero pointer becomes null. Otherwise the wrapper borrows the block's own vector instead
      // of owning one.
      return (cPtr == IntPtr.Zero) ? null : new SampledValueVector(cPtr, false);
    }
  }
}

}
