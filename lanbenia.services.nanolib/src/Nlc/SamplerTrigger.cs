/*
 * Wraps a native trigger structure whose three fields, condition, address and value, are read and
 * written in native memory on each property access. The public constructor allocates a new native
 * trigger that this wrapper owns and deletes on Dispose or finalization. The internal constructor
 * wraps an existing pointer with the ownership it is given.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Start or stop trigger of a sampler: a condition on the value at an object address.
/// </summary>
public class SamplerTrigger : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SamplerTrigger(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SamplerTrigger obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SamplerTrigger() {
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
          NanolibPINVOKE.delete_SamplerTrigger(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SamplerTriggerCondition condition {
    set {
      // The enum crosses as its int value; the getter casts it back, so a native number without a
      // named member still comes back as that cast number.
      NanolibPINVOKE.SamplerTrigger_condition_set(swigCPtr, (int)value);
    }
    get {
      return (SamplerTriggerCondition)NanolibPINVOKE.SamplerTrigger_condition_get(swigCPtr);
    }
  }

  /// <summary>
  /// The address is copied in and out; changing the returned value changes nothing.
  /// </summary>
  public OdIndex address {
    set {
      // ref passes the address of the local struct copy, from which native code copies the fields
      // in.
      NanolibPINVOKE.SamplerTrigger_address_set(swigCPtr, ref value);
    }
    get {
      IntPtr cPtr = NanolibPINVOKE.SamplerTrigger_address_get(swigCPtr);
      return Marshal.PtrToStructure<OdIndex>(cPtr);
    }
  }

  public uint value {
    set {
      NanolibPINVOKE.SamplerTrigger_value_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.SamplerTrigger_value_get(swigCPtr);
    }
  }

  public SamplerTrigger() : this(NanolibPINVOKE.new_SamplerTrigger(), true) {
  }
}

}
