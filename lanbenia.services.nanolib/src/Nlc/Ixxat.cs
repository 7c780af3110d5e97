/*
 * Wraps the native IXXAT option table. It gives the adapter bus number option name as a string,
 * and the table of allowed values as an IxxatAdapterBusNumber. Both getters go through
 * NanolibPINVOKE with the held pointer.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Option name and values for IXXAT CAN adapters; members are borrowed from this object.
/// </summary>
public class Ixxat : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Ixxat(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Ixxat obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Ixxat() {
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
          NanolibPINVOKE.delete_Ixxat(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string ADAPTER_BUS_NUMBER_OPTIONS_NAME {
    get {
      return NanolibPINVOKE.Ixxat_ADAPTER_BUS_NUMBER_OPTIONS_NAME_get(swigCPtr);
    }
  }

  public IxxatAdapterBusNumber adapterBusNumber {
    get {
      // A zero pointer from native code becomes null. Otherwise the new wrapper is made with
      // ownership false, so disposing it never calls delete on the nested table.
      IntPtr cPtr = NanolibPINVOKE.Ixxat_adapterBusNumber_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new IxxatAdapterBusNumber(cPtr, false);
    }
  }

  public Ixxat() : this(NanolibPINVOKE.new_Ixxat(), true) {
  }
}

}
