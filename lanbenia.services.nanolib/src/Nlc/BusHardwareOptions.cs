/*
 * Holds a native set of string options that addOption fills and getOptions reads back as a map.
 * The public constructor creates the native object and owns it, and Dispose or the finalizer
 * deletes it at most once under a lock on the wrapper.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Name/value options handed over when a bus is opened.
/// </summary>
public class BusHardwareOptions : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal BusHardwareOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(BusHardwareOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~BusHardwareOptions() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The zero-handle check inside the lock makes repeated disposal harmless.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_BusHardwareOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public BusHardwareOptions() : this(NanolibPINVOKE.new_BusHardwareOptions__SWIG_0(), true) {
  }

  public void addOption(string key, string value) {
    NanolibPINVOKE.BusHardwareOptions_addOption(swigCPtr, key, value);
    // Errors raised natively while adding an option are only thrown here, after the native call
    // returns.
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns a copy of the options; the wrapper owns it.
  /// </summary>
  public StringStringMap getOptions() {
    // The map is a separate object from this wrapper's options, and the returned wrapper frees it
    // on its own Dispose.
    return new StringStringMap(NanolibPINVOKE.BusHardwareOptions_getOptions(swigCPtr), true);
  }
}

}
