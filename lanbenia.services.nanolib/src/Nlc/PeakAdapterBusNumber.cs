/*
 * Wraps a native adapter bus number object and exposes sixteen read-only strings, each read
 * through its own NanolibPINVOKE getter on the held handle. Instances come either from the public
 * constructor, which owns the native memory, or from Peak.adapterBusNumber, which passes ownership
 * false so this wrapper never deletes that object.
 */
using System;
using System.Runtime.InteropServices;

namespace Nlc;

public class PeakAdapterBusNumber : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal PeakAdapterBusNumber(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PeakAdapterBusNumber obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native pointer to a caller that takes over its lifetime. Ownership is cleared before
  /// Dispose, so Dispose only zeroes the handle and the returned HandleRef still points at the
  /// undeleted object. Throws if this wrapper did not own the memory, and null yields a zero
  /// handle.
  /// </summary>
  internal static HandleRef swigRelease(PeakAdapterBusNumber obj) {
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

  ~PeakAdapterBusNumber() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The lock keeps an explicit Dispose and the finalizer from both deleting the native object.
  /// Clearing the ownership flag before the delete and zeroing the handle afterwards makes repeated
  /// calls do nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_PeakAdapterBusNumber(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// No value is cached here, so every read of these properties crosses into native code using the
  /// current handle, which is zero after Dispose.
  /// </summary>
  public string BUS_NUMBER_1_DEFAULT { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_1_DEFAULT_get(swigCPtr); } 
  }

  public string BUS_NUMBER_2 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_2_get(swigCPtr); } 
  }

  public string BUS_NUMBER_3 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_3_get(swigCPtr); } 
  }

  public string BUS_NUMBER_4 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_4_get(swigCPtr); } 
  }

  public string BUS_NUMBER_5 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_5_get(swigCPtr); } 
  }

  public string BUS_NUMBER_6 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_6_get(swigCPtr); } 
  }

  public string BUS_NUMBER_7 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_7_get(swigCPtr); } 
  }

  public string BUS_NUMBER_8 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_8_get(swigCPtr); } 
  }

  public string BUS_NUMBER_9 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_9_get(swigCPtr); } 
  }

  public string BUS_NUMBER_10 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_10_get(swigCPtr); } 
  }

  public string BUS_NUMBER_11 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_11_get(swigCPtr); } 
  }

  public string BUS_NUMBER_12 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_12_get(swigCPtr); } 
  }

  public string BUS_NUMBER_13 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_13_get(swigCPtr); } 
  }

  public string BUS_NUMBER_14 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_14_get(swigCPtr); } 
  }

  public string BUS_NUMBER_15 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_15_get(swigCPtr); } 
  }

  public string BUS_NUMBER_16 { get {
    return NanolibPINVOKE.PeakAdapterBusNumber_BUS_NUMBER_16_get(swigCPtr); } 
  }

  public PeakAdapterBusNumber() : this(NanolibPINVOKE.new_PeakAdapterBusNumber(), true) {
  }
}
