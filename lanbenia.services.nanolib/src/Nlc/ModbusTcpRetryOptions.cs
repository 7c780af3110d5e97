/*
 * Wraps a native TCP retry options object, handed out as a borrowed wrapper by
 * ModbusTcpBus.retryOptions, and exposes the maximum-retries option together with its name and
 * default value. Ownership decides disposal: an owning wrapper deletes its native object once, and
 * a borrowed one only drops its pointer.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

public class ModbusTcpRetryOptions : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ModbusTcpRetryOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ModbusTcpRetryOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// For an owned wrapper, the flag becomes false, so Dispose skips delete_ModbusTcpRetryOptions
  /// and zeroes the stored handle. The caller gets the copy taken before that, which still holds
  /// the pointer.
  /// </summary>
  internal static HandleRef swigRelease(ModbusTcpRetryOptions obj) {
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

  ~ModbusTcpRetryOptions() {
    Dispose(false);
  }

  /// <summary>
  /// SuppressFinalize after the explicit dispose stops the finalizer from running Dispose(false)
  /// later.
  /// </summary>
  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ModbusTcpRetryOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t tcpMaxRetries {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusTcpRetryOptions_tcpMaxRetries_get(swigCPtr);
      // Borrowed wrapper: disposing it never deletes the native option; null when the native
      // getter returns zero.
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t(cPtr, false);
    } 
  }

  public string TCP_MAX_RETRIES_OPTION_NAME {
    get {
      return NanolibPINVOKE.ModbusTcpRetryOptions_TCP_MAX_RETRIES_OPTION_NAME_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Read from native code as a uint on every access.
  /// </summary>
  public uint DEFAULT_TCP_MAX_RETRIES {
    get {
      return NanolibPINVOKE.ModbusTcpRetryOptions_DEFAULT_TCP_MAX_RETRIES_get(swigCPtr);
    } 
  }

  public ModbusTcpRetryOptions() : this(NanolibPINVOKE.new_ModbusTcpRetryOptions(), true) {
  }

}

}
