/*
 * Carries the outcome of reading sampled data: the error state through Result and the sample
 * blocks through getResult. Each getResult call builds a new owned SampleDataVector. Calling it
 * twice gives two vectors, and each needs its own Dispose.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of reading the sampled data.
/// </summary>
public class ResultSampleDataArray : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// The upcast pointer serves the base error queries, and the original pointer serves getResult
  /// and delete.
  /// </summary>
  internal ResultSampleDataArray(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultSampleDataArray_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultSampleDataArray obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultSampleDataArray(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Follows the derived delete, so the cleared flag keeps the base from deleting again.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Returns a copy that the caller owns.
  /// </summary>
  public SampleDataVector getResult() {
    return new SampleDataVector(NanolibPINVOKE.ResultSampleDataArray_getResult(swigCPtr), true);
  }
}

}
