/*
 * Wraps a native device identifier. It is built from a bus hardware id, a numeric id and a
 * description, plus extra byte and string ids in the longer constructor, or it is copied from
 * another DeviceId. Each constructor passes its arguments to a native factory and then throws any
 * exception the native side left in SWIGPendingException. Getters read the native fields. The bus
 * hardware id and the extra id come back as new owning wrappers; strings come back as managed
 * strings.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Identifies one device on a bus: bus hardware, numeric id, description and optional extra ids.
/// </summary>
public class DeviceId : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DeviceId(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DeviceId obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DeviceId() {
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
          NanolibPINVOKE.delete_DeviceId(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public DeviceId(BusHardwareId busHardwareId, uint deviceId, string description) : this(NanolibPINVOKE.new_DeviceId__SWIG_0(BusHardwareId.getCPtr(busHardwareId), deviceId, description), true) {
    // A null busHardwareId reaches native code as a zero pointer through getCPtr. This check turns
    // what native code reports into an exception thrown from the constructor.
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  public DeviceId(BusHardwareId busHardwareId, uint deviceId, string description, ByteVector extraId, string extraStringId) : this(NanolibPINVOKE.new_DeviceId__SWIG_1(BusHardwareId.getCPtr(busHardwareId), deviceId, description, ByteVector.getCPtr(extraId), extraStringId), true) {
    // A null extraId likewise crosses as a zero pointer; extraStringId is marshaled as a plain
    // string.
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Copies other into a new native object owned by this wrapper.
  /// </summary>
  public DeviceId(DeviceId other) : this(NanolibPINVOKE.new_DeviceId__SWIG_2(DeviceId.getCPtr(other)), true) {
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns a copy that the caller owns.
  /// </summary>
  public BusHardwareId getBusHardwareId() {
    // Each call makes a new owning wrapper, so the caller should dispose it.
    return new BusHardwareId(NanolibPINVOKE.DeviceId_getBusHardwareId(swigCPtr), true);
  }

  public uint getDeviceId() {
    return NanolibPINVOKE.DeviceId_getDeviceId(swigCPtr);
  }

  public string getDescription() {
    return NanolibPINVOKE.DeviceId_getDescription(swigCPtr);
  }

  /// <summary>
  /// Returns a copy that the caller owns.
  /// </summary>
  public ByteVector getExtraId() {
    return new ByteVector(NanolibPINVOKE.DeviceId_getExtraId(swigCPtr), true);
  }

  public string getExtraStringId() {
    return NanolibPINVOKE.DeviceId_getExtraStringId(swigCPtr);
  }

  /// <summary>
  /// Returns the native text form. It is a separate method and does not override Object.ToString,
  /// whose name differs in case.
  /// </summary>
  public string toString() {
    return NanolibPINVOKE.DeviceId_toString(swigCPtr);
  }
}

}
