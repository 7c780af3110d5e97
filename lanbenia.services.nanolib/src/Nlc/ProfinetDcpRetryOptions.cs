/*
 * Wraps a native retry options object that exposes no values of its own and only manages the
 * native lifetime. Wrappers from ProfinetDcpBus.retryOptions do not own the memory, while the
 * public constructor creates an owned native object.
 */
using System;
using System.Runtime.InteropServices;

namespace Nlc;

public class ProfinetDcpRetryOptions : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ProfinetDcpRetryOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ProfinetDcpRetryOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ProfinetDcpRetryOptions obj) {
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

  ~ProfinetDcpRetryOptions() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The disposing flag is not consulted, so explicit Dispose and the finalizer take the same path:
  /// delete the native object only when owned, then zero the handle so later calls do nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ProfinetDcpRetryOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ProfinetDcpRetryOptions() : this(NanolibPINVOKE.new_ProfinetDcpRetryOptions(), true) {
  }
}
