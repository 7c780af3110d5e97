/*
 * Wraps a native TCP timeout options object, handed out borrowed by ModbusTcpBus.timeoutOptions,
 * and exposes separate TCP and UDP timeout options. Each option comes with a name string and a
 * default uint fetched from native code per access. Only an owning instance deletes the native
 * object, at most once, and every disposal path leaves the handle zero.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

public class ModbusTcpTimeoutOptions : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// Takes the pointer as given; with ownership false this wrapper never deletes it.
  /// </summary>
  internal ModbusTcpTimeoutOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ModbusTcpTimeoutOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ModbusTcpTimeoutOptions obj) {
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

  ~ModbusTcpTimeoutOptions() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Both the explicit and the finalizer path do the same work under the lock: delete when owned,
  /// then zero the handle.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ModbusTcpTimeoutOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t tcpTimeout {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusTcpTimeoutOptions_tcpTimeout_get(swigCPtr);
      // Non-owning wrapper around the native TCP timeout option; null when the getter returns
      // zero.
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t(cPtr, false);
    } 
  }

  public string TCP_TIMEOUT_OPTION_NAME {
    get {
      return NanolibPINVOKE.ModbusTcpTimeoutOptions_TCP_TIMEOUT_OPTION_NAME_get(swigCPtr);
    } 
  }

  public uint DEFAULT_TCP_TIMEOUT {
    get {
      return NanolibPINVOKE.ModbusTcpTimeoutOptions_DEFAULT_TCP_TIMEOUT_get(swigCPtr);
    } 
  }

  public SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t udpTimeout {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusTcpTimeoutOptions_udpTimeout_get(swigCPtr);
      // Borrowed in the same way as tcpTimeout, so its lifetime is left to the native side.
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t(cPtr, false);
    } 
  }

  public string UDP_TIMEOUT_OPTION_NAME {
    get {
      return NanolibPINVOKE.ModbusTcpTimeoutOptions_UDP_TIMEOUT_OPTION_NAME_get(swigCPtr);
    } 
  }

  public uint DEFAULT_UDP_TIMEOUT {
    get {
      return NanolibPINVOKE.ModbusTcpTimeoutOptions_DEFAULT_UDP_TIMEOUT_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Creates a new native TCP timeout options object that this wrapper owns and will delete on
  /// disposal.
  /// </summary>
  public ModbusTcpTimeoutOptions() : this(NanolibPINVOKE.new_ModbusTcpTimeoutOptions(), true) {
  }

}

}
