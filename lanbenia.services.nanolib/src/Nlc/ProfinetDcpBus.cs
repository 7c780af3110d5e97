/*
 * Wraps a native Profinet DCP bus object that groups two option sets, timeout and retry, each
 * returned as a fresh non-owning wrapper on every read. The public constructor creates and owns
 * the native object, and Dispose or the finalizer deletes it at most once under a lock.
 */
using System;
using System.Runtime.InteropServices;

namespace Nlc;

public class ProfinetDcpBus : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ProfinetDcpBus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ProfinetDcpBus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ProfinetDcpBus obj) {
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

  ~ProfinetDcpBus() {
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
          NanolibPINVOKE.delete_ProfinetDcpBus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// A new ProfinetDcpTimeoutOptions is built on each access with ownership false, so disposing any
  /// of them never deletes the native member; a zero pointer gives null.
  /// </summary>
  public ProfinetDcpTimeoutOptions timeoutOptions { get {
    IntPtr cPtr = NanolibPINVOKE.ProfinetDcpBus_timeoutOptions_get(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new ProfinetDcpTimeoutOptions(cPtr, false);
  } 
  }

  /// <summary>
  /// Same non-owning pattern as timeoutOptions.
  /// </summary>
  public ProfinetDcpRetryOptions retryOptions { get {
    IntPtr cPtr = NanolibPINVOKE.ProfinetDcpBus_retryOptions_get(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new ProfinetDcpRetryOptions(cPtr, false);
  } 
  }

  public ProfinetDcpBus() : this(NanolibPINVOKE.new_ProfinetDcpBus(), true) {
  }
}
