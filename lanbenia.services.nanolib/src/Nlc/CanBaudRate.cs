/*
 * Wraps a native object whose read-only string properties give the CAN baud rate values. Each
 * getter calls a NanolibPINVOKE entry with the stored pointer and returns the string it gives. A
 * wrapper made by the public constructor owns its native object; one made through the internal
 * constructor, as CanBus.baudRate does, borrows it. Dispose releases the native side only when the
 * wrapper owns it.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Names the CAN baud rate values that the CAN bus option accepts.
/// </summary>
public class CanBaudRate : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True only while this wrapper must release the native object. Dispose clears it before calling
  /// delete_CanBaudRate, so the release happens at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal CanBaudRate(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CanBaudRate obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CanBaudRate() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A second Dispose, or the finalizer after an explicit Dispose, finds the handle zeroed and
      // does nothing.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          NanolibPINVOKE.delete_CanBaudRate(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string BAUD_RATE_1000K {
    get {
      return NanolibPINVOKE.CanBaudRate_BAUD_RATE_1000K_get(swigCPtr);
    }
  }

  public string BAUD_RATE_500K {
    get {
      return NanolibPINVOKE.CanBaudRate_BAUD_RATE_500K_get(swigCPtr);
    }
  }

  public string BAUD_RATE_250K {
    get {
      return NanolibPINVOKE.CanBaudRate_BAUD_RATE_250K_get(swigCPtr);
    }
  }

  public string BAUD_RATE_125K {
    get {
      return NanolibPINVOKE.CanBaudRate_BAUD_RATE_125K_get(swigCPtr);
    }
  }

  public string BAUD_RATE_50K {
    get {
      return NanolibPINVOKE.CanBaudRate_BAUD_RATE_50K_get(swigCPtr);
    }
  }

  public string BAUD_RATE_20K {
    get {
      return NanolibPINVOKE.CanBaudRate_BAUD_RATE_20K_get(swigCPtr);
    }
  }

  public string BAUD_RATE_10K {
    get {
      return NanolibPINVOKE.CanBaudRate_BAUD_RATE_10K_get(swigCPtr);
    }
  }

  public CanBaudRate() : this(NanolibPINVOKE.new_CanBaudRate(), true) {
  }
}

}
