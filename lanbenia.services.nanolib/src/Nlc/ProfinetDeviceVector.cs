/*
 * Wraps a native vector of PROFINET devices that can be read by index or walked with foreach. The
 * size and the elements are fetched from native code on every access. Each element wrapper is a
 * non-owning view, valid only while this vector is alive.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Native vector of PROFINET devices.
/// </summary>
public class ProfinetDeviceVector : IDisposable, IEnumerable<ProfinetDevice> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ProfinetDeviceVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ProfinetDeviceVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ProfinetDeviceVector() {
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
          NanolibPINVOKE.delete_ProfinetDeviceVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Creates an empty, owned vector that Add can fill.
  /// </summary>
  public ProfinetDeviceVector() : this(NanolibPINVOKE.new_ProfinetDeviceVector__SWIG_0(), true) {
  }

  public int Count {
    get {
      // Read from native code on each access rather than stored, so it reflects elements added
      // since the last read.
      return (int)NanolibPINVOKE.ProfinetDeviceVector_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side. Elements are borrowed from the vector.
  /// </summary>
  public ProfinetDevice this[int index] {
    get {
      ProfinetDevice ret = new ProfinetDevice(NanolibPINVOKE.ProfinetDeviceVector_getitem(swigCPtr, index), false);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(ProfinetDevice x) {
    // A null device is passed as a zero handle. A native failure is recorded and rethrown on the
    // next line.
    NanolibPINVOKE.ProfinetDeviceVector_Add(swigCPtr, ProfinetDevice.getCPtr(x));
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Walks the elements by index, reading the size anew on each step.
  /// </summary>
  public IEnumerator<ProfinetDevice> GetEnumerator() {
    // An empty vector yields nothing, because Count is 0 before the first step. Items are views
    // into the vector, so dispose of the vector only after the loop and after any kept items are
    // no longer used.
    for (int i = 0; i < Count; i++) {
      yield return this[i];
    }
  }

  /// <summary>
  /// The non-generic enumerator forwards to the typed one, so both walks behave alike.
  /// </summary>
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }
}

}
