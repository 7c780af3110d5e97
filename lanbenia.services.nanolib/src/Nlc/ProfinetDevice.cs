/*
 * Describes one PROFINET device as a native struct. Its fields are read and written straight
 * through native calls, with nothing cached on the managed side. The public constructor allocates
 * an owned, empty device. Devices taken from a vector are views, and the macAddress getter returns
 * a view into the device itself.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A device found by a PROFINET DCP scan: name, vendor, MAC address and IPv4 settings.
/// </summary>
public class ProfinetDevice : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ProfinetDevice(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ProfinetDevice obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ProfinetDevice() {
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
          NanolibPINVOKE.delete_ProfinetDevice(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each get returns a fresh managed string read from native memory, so a later get sees what set
  /// wrote.
  /// </summary>
  public string deviceName {
    set {
      NanolibPINVOKE.ProfinetDevice_deviceName_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.ProfinetDevice_deviceName_get(swigCPtr);
    }
  }

  public string deviceVendor {
    set {
      NanolibPINVOKE.ProfinetDevice_deviceVendor_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.ProfinetDevice_deviceVendor_get(swigCPtr);
    }
  }

  public MacAddress macAddress {
    set {
      NanolibPINVOKE.ProfinetDevice_macAddress_set(swigCPtr, MacAddress.getCPtr(value));
    }
    get {
      IntPtr cPtr = NanolibPINVOKE.ProfinetDevice_macAddress_get(swigCPtr);
      // The MacAddress wrapper does not own its memory, so it must not be used after this device
      // is disposed. A zero pointer from native code becomes null.
      return (cPtr == IntPtr.Zero) ? null : new MacAddress(cPtr, false);
    }
  }

  /// <summary>
  /// The IPv4 values are exposed as raw uint fields. This class does no conversion to or from
  /// dotted notation.
  /// </summary>
  public uint ipAddress {
    set {
      NanolibPINVOKE.ProfinetDevice_ipAddress_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.ProfinetDevice_ipAddress_get(swigCPtr);
    }
  }

  public uint netMask {
    set {
      NanolibPINVOKE.ProfinetDevice_netMask_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.ProfinetDevice_netMask_get(swigCPtr);
    }
  }

  public uint defaultGateway {
    set {
      NanolibPINVOKE.ProfinetDevice_defaultGateway_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.ProfinetDevice_defaultGateway_get(swigCPtr);
    }
  }

  public ProfinetDevice() : this(NanolibPINVOKE.new_ProfinetDevice(), true) {
  }
}

}
