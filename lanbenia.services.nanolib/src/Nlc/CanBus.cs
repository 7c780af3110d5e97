/*
 * Wraps a native object that holds the CAN baud rate option name and three nested option tables:
 * baud rate, IXXAT and PEAK. Each table getter takes the raw pointer the native side returns and
 * wraps it with ownership false, so disposing the table wrapper leaves the native table alone. A
 * zero pointer yields null.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// CAN bus option names and values; the nested tables are borrowed members.
/// </summary>
public class CanBus : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal CanBus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CanBus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CanBus() {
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
          NanolibPINVOKE.delete_CanBus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string BAUD_RATE_OPTIONS_NAME {
    get {
      return NanolibPINVOKE.CanBus_BAUD_RATE_OPTIONS_NAME_get(swigCPtr);
    }
  }

  public CanBaudRate baudRate {
    get {
      // Each read builds a new wrapper over whatever pointer native code returns, so two reads
      // give two distinct C# objects.
      IntPtr cPtr = NanolibPINVOKE.CanBus_baudRate_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new CanBaudRate(cPtr, false);
    }
  }

  public Ixxat ixxat {
    get {
      IntPtr cPtr = NanolibPINVOKE.CanBus_ixxat_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new Ixxat(cPtr, false);
    }
  }

  public Peak peak {
    get {
      IntPtr cPtr = NanolibPINVOKE.CanBus_peak_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new Peak(cPtr, false);
    }
  }

  public CanBus() : this(NanolibPINVOKE.new_CanBus(), true) {
  }
}

}
