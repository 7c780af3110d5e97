/*
 * Wraps a native object reached through a HandleRef and exposes two read-only values, an option
 * name string and a PeakAdapterBusNumber view, each fetched by a NanolibPINVOKE call. The public
 * constructor creates and owns the native object, and Dispose or the finalizer deletes it at most
 * once before zeroing the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Nlc;

public class Peak : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Peak(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Peak obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Peak obj) {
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

  ~Peak() {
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
          NanolibPINVOKE.delete_Peak(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string ADAPTER_BUS_NUMBER_OPTIONS_NAME { get {
    return NanolibPINVOKE.Peak_ADAPTER_BUS_NUMBER_OPTIONS_NAME_get(swigCPtr); } 
  }

  /// <summary>
  /// The wrapper is built with ownership false, so disposing it only clears its own handle and
  /// never deletes the native member; a zero pointer yields null.
  /// </summary>
  public PeakAdapterBusNumber adapterBusNumber { get {
    IntPtr cPtr = NanolibPINVOKE.Peak_adapterBusNumber_get(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new PeakAdapterBusNumber(cPtr, false);
  } 
  }

  public Peak() : this(NanolibPINVOKE.new_Peak(), true) {
  }
}
