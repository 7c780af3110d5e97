/*
 * Wraps a native object whose single string property gives the default IXXAT bus number value,
 * read through NanolibPINVOKE on each access. The wrapper deletes the native object on Dispose or
 * finalization only when it owns it, as after the public constructor.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Names the bus numbers an IXXAT adapter accepts.
/// </summary>
public class IxxatAdapterBusNumber : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal IxxatAdapterBusNumber(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IxxatAdapterBusNumber obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IxxatAdapterBusNumber() {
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
          NanolibPINVOKE.delete_IxxatAdapterBusNumber(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each read crosses to native code and marshals a new managed string.
  /// </summary>
  public string BUS_NUMBER_0_DEFAULT {
    get {
      return NanolibPINVOKE.IxxatAdapterBusNumber_BUS_NUMBER_0_DEFAULT_get(swigCPtr);
    }
  }

  public IxxatAdapterBusNumber() : this(NanolibPINVOKE.new_IxxatAdapterBusNumber(), true) {
  }
}

}
