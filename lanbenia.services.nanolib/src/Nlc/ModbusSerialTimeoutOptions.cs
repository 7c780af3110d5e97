/*
 * Wraps a native serial timeout options object, which ModbusSerialBus.timeoutOptions returns as a
 * borrowed wrapper. It exposes a nominal and a minimum timeout option, each with a name string and
 * a default number read from native code on every access. Only an owning instance deletes the
 * native object when disposed.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

public class ModbusSerialTimeoutOptions : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ModbusSerialTimeoutOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ModbusSerialTimeoutOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ModbusSerialTimeoutOptions obj) {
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

  /// <summary>
  /// Runs only if Dispose was not called, because Dispose suppresses finalization; it then frees an
  /// owned native object that was never disposed.
  /// </summary>
  ~ModbusSerialTimeoutOptions() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The handle is zeroed whether or not it was owned, so any later native call from this wrapper
  /// receives a zero handle.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ModbusSerialTimeoutOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t nominalTimeout {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusSerialTimeoutOptions_nominalTimeout_get(swigCPtr);
      // The option object is borrowed (ownership false): disposing it leaves the native option in
      // place, and a zero pointer gives null.
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t(cPtr, false);
    } 
  }

  public string NOMINAL_TIMEOUT_OPTION_NAME {
    get {
      return NanolibPINVOKE.ModbusSerialTimeoutOptions_NOMINAL_TIMEOUT_OPTION_NAME_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Not cached: each read is a fresh call across the interop boundary.
  /// </summary>
  public uint DEFAULT_NOMINAL_TIMEOUT {
    get {
      return NanolibPINVOKE.ModbusSerialTimeoutOptions_DEFAULT_NOMINAL_TIMEOUT_get(swigCPtr);
    } 
  }

  public SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t minimumTimeout {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusSerialTimeoutOptions_minimumTimeout_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t(cPtr, false);
    } 
  }

  public string MINIMUM_TIMEOUT_OPTION_NAME {
    get {
      return NanolibPINVOKE.ModbusSerialTimeoutOptions_MINIMUM_TIMEOUT_OPTION_NAME_get(swigCPtr);
    } 
  }

  public uint DEFAULT_MINIMUM_TIMEOUT {
    get {
      return NanolibPINVOKE.ModbusSerialTimeoutOptions_DEFAULT_MINIMUM_TIMEOUT_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Creates a new native timeout options object and takes ownership of it.
  /// </summary>
  public ModbusSerialTimeoutOptions() : this(NanolibPINVOKE.new_ModbusSerialTimeoutOptions(), true) {
  }

}

}
