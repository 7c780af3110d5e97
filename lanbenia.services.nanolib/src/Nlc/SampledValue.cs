/*
 * Represents one sample as a native struct with a signed value and an unsigned collection time in
 * milliseconds, both read and written directly in native memory. Wrappers obtained from the
 * SampledValueVector indexer do not own that memory and are valid only while the vector lives.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// One sampled value and the time it was collected.
/// </summary>
public class SampledValue : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SampledValue(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SampledValue obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SampledValue() {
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
          NanolibPINVOKE.delete_SampledValue(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public long value {
    set {
      // Here value is the setter's implicit parameter, not a recursive call to this property.
      NanolibPINVOKE.SampledValue_value_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.SampledValue_value_get(swigCPtr);
    }
  }

  /// <summary>
  /// Stored as ulong milliseconds. This class does no unit conversion.
  /// </summary>
  public ulong collectTimeMsec {
    set {
      NanolibPINVOKE.SampledValue_collectTimeMsec_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.SampledValue_collectTimeMsec_get(swigCPtr);
    }
  }
}

}
