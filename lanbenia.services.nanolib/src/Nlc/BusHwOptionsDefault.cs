/*
 * Exposes default option tables for CAN and Modbus serial buses from a native object that this
 * wrapper creates and owns. Each property read produces a fresh wrapper around a member of that
 * object. These wrappers do not own their member and stay valid only while this object lives.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Default option tables per bus kind; each table is a borrowed member of this object.
/// </summary>
public class BusHwOptionsDefault : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal BusHwOptionsDefault(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(BusHwOptionsDefault obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~BusHwOptionsDefault() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle means the object was already disposed, so nothing is deleted.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_BusHwOptionsDefault(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public CanBus canBus {
    get {
      // A zero pointer gives null. Otherwise the new wrapper has ownership false, so disposing it
      // frees nothing, and it points into this object's memory.
      IntPtr cPtr = NanolibPINVOKE.BusHwOptionsDefault_canBus_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new CanBus(cPtr, false);
    }
  }

  public ModbusSerialBus modbusSerialBus {
    get {
      // Works the same way as canBus: a wrapper that borrows memory, made anew on every read.
      IntPtr cPtr = NanolibPINVOKE.BusHwOptionsDefault_modbusSerialBus_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ModbusSerialBus(cPtr, false);
    }
  }

  public BusHwOptionsDefault() : this(NanolibPINVOKE.new_BusHwOptionsDefault(), true) {
  }
}

}
