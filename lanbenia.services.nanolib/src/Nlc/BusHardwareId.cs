/*
 * Wraps a native bus hardware id through a handle and reads its hardware, protocol and name
 * strings from the native side. The ownership flag set at construction decides whether Dispose
 * deletes the native object. The copy constructor always takes ownership, while wrappers created
 * with false only borrow the object.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Identifies one piece of bus hardware together with the protocol spoken over it.
/// </summary>
public class BusHardwareId : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal BusHardwareId(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle.
  /// </summary>
  internal static HandleRef getCPtr(BusHardwareId obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~BusHardwareId() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        // Ownership is cleared before the delete, so a later Dispose or the finalizer cannot free
        // the same object twice.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_BusHardwareId(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Copies other into a new native object owned by this wrapper.
  /// </summary>
  public BusHardwareId(BusHardwareId other) : this(NanolibPINVOKE.new_BusHardwareId__SWIG_2(BusHardwareId.getCPtr(other)), true) {
    // A native error raised during the copy is rethrown here as a .NET exception.
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  public string getBusHardware() {
    return NanolibPINVOKE.BusHardwareId_getBusHardware(swigCPtr);
  }

  public string getProtocol() {
    return NanolibPINVOKE.BusHardwareId_getProtocol(swigCPtr);
  }

  public string getName() {
    return NanolibPINVOKE.BusHardwareId_getName(swigCPtr);
  }
}

}
