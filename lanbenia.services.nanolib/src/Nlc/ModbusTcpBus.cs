/*
 * Wraps a native TCP bus settings object and hands out borrowed wrappers for its timeout and retry
 * options. The public constructor makes and owns a new native object; the internal one wraps an
 * existing pointer with the ownership given.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

public class ModbusTcpBus : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ModbusTcpBus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so null can be passed through to native functions.
  /// </summary>
  internal static HandleRef getCPtr(ModbusTcpBus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ModbusTcpBus obj) {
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

  ~ModbusTcpBus() {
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
          NanolibPINVOKE.delete_ModbusTcpBus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each read builds a new non-owning wrapper around the pointer the native getter returns, so two
  /// reads give two distinct managed objects; the result is null only when that pointer is zero.
  /// </summary>
  public ModbusTcpTimeoutOptions timeoutOptions {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusTcpBus_timeoutOptions_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ModbusTcpTimeoutOptions(cPtr, false);
    } 
  }

  public ModbusTcpRetryOptions retryOptions {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusTcpBus_retryOptions_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ModbusTcpRetryOptions(cPtr, false);
    } 
  }

  public ModbusTcpBus() : this(NanolibPINVOKE.new_ModbusTcpBus(), true) {
  }

}

}
