/*
 * Carries a sampler state query result together with the inherited error state. Disposal deletes
 * through the derived pointer first, then the base zeroes its handle.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Result of a sampler state query.
/// </summary>
public class ResultSamplerState : Result {
  private HandleRef swigCPtr;

  /// <summary>
  /// Same split as the other results: an upcast pointer for the base and the original pointer here.
  /// </summary>
  internal ResultSamplerState(IntPtr cPtr, bool cMemoryOwn) : base(NanolibPINVOKE.ResultSamplerState_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ResultSamplerState obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ResultSamplerState(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public SamplerState getResult() {
    // The native int is cast to SamplerState with no range check on this side.
    return (SamplerState)NanolibPINVOKE.ResultSamplerState_getResult(swigCPtr);
  }
}

}
