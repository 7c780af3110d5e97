/*
 * Wraps a native object whose read-only string properties each fetch one baud rate text from
 * native code on every read. The public constructor creates and owns the native object, which
 * Dispose or the finalizer then deletes once. Wrappers built through the internal constructor free
 * it only when given ownership. After Dispose the handle is zero, and every getter passes that
 * zero pointer to native code.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Names the baud rate values that the serial baud rate option accepts.
/// </summary>
public class SerialBaudRate : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SerialBaudRate(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SerialBaudRate obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SerialBaudRate() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle means the wrapper was already disposed or never got a pointer, and then
      // nothing is deleted.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_SerialBaudRate(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each getter returns a newly marshalled string whose text comes from native code, not from the
  /// property name, so callers should pass on the returned text rather than build it from the
  /// number.
  /// </summary>
  public string BAUD_RATE_7200 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_7200_get(swigCPtr);
    }
  }

  public string BAUD_RATE_9600 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_9600_get(swigCPtr);
    }
  }

  public string BAUD_RATE_14400 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_14400_get(swigCPtr);
    }
  }

  public string BAUD_RATE_19200 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_19200_get(swigCPtr);
    }
  }

  public string BAUD_RATE_38400 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_38400_get(swigCPtr);
    }
  }

  public string BAUD_RATE_56000 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_56000_get(swigCPtr);
    }
  }

  public string BAUD_RATE_57600 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_57600_get(swigCPtr);
    }
  }

  public string BAUD_RATE_115200 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_115200_get(swigCPtr);
    }
  }

  public string BAUD_RATE_128000 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_128000_get(swigCPtr);
    }
  }

  public string BAUD_RATE_256000 {
    get {
      return NanolibPINVOKE.SerialBaudRate_BAUD_RATE_256000_get(swigCPtr);
    }
  }

  public SerialBaudRate() : this(NanolibPINVOKE.new_SerialBaudRate(), true) {
  }
}

}
