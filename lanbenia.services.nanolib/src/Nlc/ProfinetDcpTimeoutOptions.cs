/*
 * Wraps a native timeout options object holding two settings, scan and response, each with an
 * option name string, a uint default and a SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t value
 * handle. Every property reads straight through NanolibPINVOKE on the held handle, so nothing is
 * cached. Instances from ProfinetDcpBus.timeoutOptions do not own the native memory, while the
 * public constructor does.
 */
using System;
using System.Runtime.InteropServices;

namespace Nlc;

public class ProfinetDcpTimeoutOptions : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ProfinetDcpTimeoutOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ProfinetDcpTimeoutOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws if not owned; otherwise clears the flag so the following Dispose zeroes this wrapper's
  /// handle without deleting, and returns the pointer, which still refers to the undeleted object.
  /// </summary>
  internal static HandleRef swigRelease(ProfinetDcpTimeoutOptions obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  ~ProfinetDcpTimeoutOptions() {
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
          NanolibPINVOKE.delete_ProfinetDcpTimeoutOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns a non-owning wrapper, or null for a zero pointer; this class has no setter, so the
  /// option is reached only through that handle.
  /// </summary>
  public SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t scanTimeout { get {
    IntPtr cPtr = NanolibPINVOKE.ProfinetDcpTimeoutOptions_scanTimeout_get(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t(cPtr, false);
  } 
  }

  public string SCAN_TIMEOUT_OPTION_NAME { get {
    return NanolibPINVOKE.ProfinetDcpTimeoutOptions_SCAN_TIMEOUT_OPTION_NAME_get(swigCPtr); } 
  }

  /// <summary>
  /// A plain uint returned by value, unlike the option properties, so it needs no null check.
  /// </summary>
  public uint DEFAULT_SCAN_TIMEOUT_MSEC { get {
    return NanolibPINVOKE.ProfinetDcpTimeoutOptions_DEFAULT_SCAN_TIMEOUT_MSEC_get(swigCPtr); } 
  }

  public SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t responseTimeout { get {
    IntPtr cPtr = NanolibPINVOKE.ProfinetDcpTimeoutOptions_responseTimeout_get(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t(cPtr, false);
  } 
  }

  public string RESPONSE_TIMEOUT_OPTION_NAME { get {
    return NanolibPINVOKE.ProfinetDcpTimeoutOptions_RESPONSE_TIMEOUT_OPTION_NAME_get(swigCPtr); } 
  }

  public uint DEFAULT_RESPONSE_TIMEOUT_MSEC { get {
    return NanolibPINVOKE.ProfinetDcpTimeoutOptions_DEFAULT_RESPONSE_TIMEOUT_MSEC_get(swigCPtr); } 
  }

  public ProfinetDcpTimeoutOptions() : this(NanolibPINVOKE.new_ProfinetDcpTimeoutOptions(), true) {
  }
}
