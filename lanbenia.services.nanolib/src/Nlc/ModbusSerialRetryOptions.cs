/*
 * Wraps a native serial retry options object, owned when made by the public constructor or
 * borrowed when passed in with ownership false, as ModbusSerialBus.retryOptions does.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

public class ModbusSerialRetryOptions : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ModbusSerialRetryOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ModbusSerialRetryOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws when this wrapper does not own the native object, since only an owner can give it away;
  /// null input gives a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(ModbusSerialRetryOptions obj) {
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

  ~ModbusSerialRetryOptions() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // Only an owning wrapper calls delete_ModbusSerialRetryOptions; a borrowed one just drops
      // its pointer.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_ModbusSerialRetryOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ModbusSerialRetryOptions() : this(NanolibPINVOKE.new_ModbusSerialRetryOptions(), true) {
  }

}

}
