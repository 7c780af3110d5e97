/*
 * Holds sampler settings in a native struct whose fields are read and written straight through
 * native calls. A caller builds one with the public constructor, sets mode, timing and triggers,
 * and fills trackedAddresses. MAX_TRACKED_ADDRESSES reads a limit from native code. The trigger
 * and address getters return views into this configuration, so changes made through them land here
 * directly, and they must not outlive it.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Sampler settings: mode, period, duration, triggers and the tracked object addresses.
/// </summary>
public class SamplerConfiguration : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True for instances from the public constructor, which Dispose or the finalizer then frees.
  /// </summary>
  protected bool swigCMemOwn;

  internal SamplerConfiguration(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SamplerConfiguration obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SamplerConfiguration() {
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
          NanolibPINVOKE.delete_SamplerConfiguration(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SamplerMode mode {
    set {
      // The enum is sent as its int value and read back with a cast, with no range check on this
      // side.
      NanolibPINVOKE.SamplerConfiguration_mode_set(swigCPtr, (int)value);
    }
    get {
      return (SamplerMode)NanolibPINVOKE.SamplerConfiguration_mode_get(swigCPtr);
    }
  }

  /// <summary>
  /// A plain flag forwarded to native code. This class does not act on it.
  /// </summary>
  public bool usingSoftwareImplementation {
    set {
      NanolibPINVOKE.SamplerConfiguration_usingSoftwareImplementation_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.SamplerConfiguration_usingSoftwareImplementation_get(swigCPtr);
    }
  }

  /// <summary>
  /// ushort limits the period to 0..65535 milliseconds. A larger number needs an explicit cast that
  /// wraps: (ushort)70000 gives 4464.
  /// </summary>
  public ushort periodMilliseconds {
    set {
      NanolibPINVOKE.SamplerConfiguration_periodMilliseconds_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.SamplerConfiguration_periodMilliseconds_get(swigCPtr);
    }
  }

  /// <summary>
  /// uint allows up to 4294967295 milliseconds, about 49.7 days.
  /// </summary>
  public uint durationMilliseconds {
    set {
      NanolibPINVOKE.SamplerConfiguration_durationMilliseconds_set(swigCPtr, value);
    }
    get {
      return NanolibPINVOKE.SamplerConfiguration_durationMilliseconds_get(swigCPtr);
    }
  }

  /// <summary>
  /// Borrowed member: setting its fields changes this configuration.
  /// </summary>
  public SamplerTrigger startTrigger {
    set {
      // Passes the trigger's handle. A null or disposed trigger arrives as a zero handle.
      NanolibPINVOKE.SamplerConfiguration_startTrigger_set(swigCPtr, SamplerTrigger.getCPtr(value));
    }
    get {
      IntPtr cPtr = NanolibPINVOKE.SamplerConfiguration_startTrigger_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SamplerTrigger(cPtr, false);
    }
  }

  /// <summary>
  /// Borrowed member: setting its fields changes this configuration.
  /// </summary>
  public SamplerTrigger stopTrigger {
    set {
      NanolibPINVOKE.SamplerConfiguration_stopTrigger_set(swigCPtr, SamplerTrigger.getCPtr(value));
    }
    get {
      // Each get builds a new view. A zero pointer becomes null.
      IntPtr cPtr = NanolibPINVOKE.SamplerConfiguration_stopTrigger_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SamplerTrigger(cPtr, false);
    }
  }

  /// <summary>
  /// Setting copies the vector into the configuration; the getter returns a borrowed member.
  /// </summary>
  public OdIndexVector trackedAddresses {
    set {
      // A null vector reaches native code as a zero handle.
      NanolibPINVOKE.SamplerConfiguration_trackedAddresses_set(swigCPtr, OdIndexVector.getCPtr(value));
    }
    get {
      IntPtr cPtr = NanolibPINVOKE.SamplerConfiguration_trackedAddresses_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new OdIndexVector(cPtr, false);
    }
  }

  public static uint MAX_TRACKED_ADDRESSES {
    get {
      // Static, and read from native code on every access rather than cached.
      return NanolibPINVOKE.SamplerConfiguration_MAX_TRACKED_ADDRESSES_get();
    }
  }

  /// <summary>
  /// Creates an owned configuration that Dispose or the finalizer frees.
  /// </summary>
  public SamplerConfiguration() : this(NanolibPINVOKE.new_SamplerConfiguration(), true) {
  }
}

}
