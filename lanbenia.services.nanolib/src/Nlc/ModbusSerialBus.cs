/*
 * Wraps a native serial bus settings object behind a handle and exposes its baud-rate, parity,
 * timeout and retry settings through read-only properties, each calling into NanolibPINVOKE. The
 * public constructor creates and owns a new native object, while the internal one wraps an
 * existing pointer with the ownership given. Dispose, the finalizer and swigRelease all end with
 * the handle zeroed, and only an owning wrapper calls delete_ModbusSerialBus, at most once.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

public class ModbusSerialBus : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable until each native call that receives it returns.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when disposal must delete the native object; cleared before deletion or hand-off so the
  /// delete runs at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal ModbusSerialBus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ModbusSerialBus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands native ownership to the caller: the flag is cleared before Dispose, so the object is
  /// only detached and not deleted, and the copy of the handle taken beforehand is returned.
  /// </summary>
  internal static HandleRef swigRelease(ModbusSerialBus obj) {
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

  ~ModbusSerialBus() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock stops a concurrent Dispose and finalizer from both deleting; a second call finds a
    // zero handle and does nothing.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ModbusSerialBus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string BAUD_RATE_OPTIONS_NAME {
    get {
      return NanolibPINVOKE.ModbusSerialBus_BAUD_RATE_OPTIONS_NAME_get(swigCPtr);
    } 
  }

  public SerialBaudRate baudRate {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusSerialBus_baudRate_get(swigCPtr);
      // Wrapped with ownership false, so disposing the returned object never deletes the native
      // baud-rate object; a zero pointer gives null.
      return (cPtr == IntPtr.Zero) ? null : new SerialBaudRate(cPtr, false);
    } 
  }

  public string PARITY_OPTIONS_NAME {
    get {
      return NanolibPINVOKE.ModbusSerialBus_PARITY_OPTIONS_NAME_get(swigCPtr);
    } 
  }

  public SerialParity parity {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusSerialBus_parity_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SerialParity(cPtr, false);
    } 
  }

  public ModbusSerialTimeoutOptions timeoutOptions {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusSerialBus_timeoutOptions_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ModbusSerialTimeoutOptions(cPtr, false);
    } 
  }

  public ModbusSerialRetryOptions retryOptions {
    get {
      IntPtr cPtr = NanolibPINVOKE.ModbusSerialBus_retryOptions_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ModbusSerialRetryOptions(cPtr, false);
    } 
  }

  public ModbusSerialBus() : this(NanolibPINVOKE.new_ModbusSerialBus(), true) {
  }

}

}
