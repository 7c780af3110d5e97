/*
 * Wraps a native logging-callback object and sends native log calls to a managed override. The
 * public constructor creates the native object as owned, then connects the director. Reflection
 * checks whether the runtime type overrides callback with exactly the six parameter types in
 * swigMethodTypes0. If it does, a delegate to SwigDirectorMethodcallback is registered, and native
 * calls through it reach the virtual callback. Dispose, whether called directly or run by the
 * finalizer, deletes an owned native object once and then zeroes the handle.
 */
namespace Nlc {
using System;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// Receives the log messages of NanoLib once it is set with NanoLibAccessor.setLoggingCallback.
/// Derive from it and override callback: the constructor hands native code a delegate for each
/// overridden method (SWIG director), and native code calls back through it.
/// </summary>
public class NlcLoggingCallback : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal NlcLoggingCallback(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // HandleRef ties this wrapper to the pointer, so the wrapper stays alive while a P/Invoke call
    // is using swigCPtr.
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(NlcLoggingCallback obj) {
    // A null wrapper maps to a zero handle, so native code receives a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~NlcLoggingCallback() {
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
          // The flag is cleared before deleting, and the handle is zeroed below, so a second
          // Dispose does nothing.
          swigCMemOwn = false;
          NanolibPINVOKE.delete_NlcLoggingCallback(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual void callback(string payload_str, string formatted_str, string logger_name, uint log_level, ulong time_since_epoch, ulong thread_id) {
    NanolibPINVOKE.NlcLoggingCallback_callback(swigCPtr, payload_str, formatted_str, logger_name, log_level, time_since_epoch, thread_id);
    // After the native call, any exception that the native side stored for managed code is
    // rethrown here.
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  public NlcLoggingCallback() : this(NanolibPINVOKE.new_NlcLoggingCallback(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// The delegate is kept in a field: native code holds only its function pointer. A method not
  /// overridden passes null, and native code then runs its own implementation.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("callback", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateNlcLoggingCallback_0(SwigDirectorMethodcallback);
    NanolibPINVOKE.NlcLoggingCallback_director_connect(swigCPtr, swigDelegate0);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    // The search covers the runtime type's instance methods, including inherited and non-public
    // ones.
    MethodInfo[] methodInfos = this.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
    foreach (MethodInfo methodInfo in methodInfos) {
      if (methodInfo.DeclaringType == null)
        continue;
      if (methodInfo.Name != methodName)
        continue;
      ParameterInfo[] parameters = methodInfo.GetParameters();
      if (parameters.Length != methodTypes.Length)
        continue;
      bool parametersMatch = true;
      for (int i = 0; i < parameters.Length; i++) {
        if (parameters[i].ParameterType != methodTypes[i]) {
          parametersMatch = false;
          break;
        }
      }
      if (!parametersMatch)
        continue;
      // A method counts as an override only when it is declared in a subclass and its base
      // definition lives in another type. For example, a subclass that overrides callback has a
      // DeclaringType of that subclass, while its base definition belongs to NlcLoggingCallback,
      // so the test returns true; a plain NlcLoggingCallback returns false.
      if (methodInfo.IsVirtual && (methodInfo.DeclaringType.IsSubclassOf(typeof(NlcLoggingCallback))) &&
          methodInfo.DeclaringType != methodInfo.GetBaseDefinition().DeclaringType) {
        return true;
      }
    }
    return false;
  }

  private void SwigDirectorMethodcallback(string payload_str, string formatted_str, string logger_name, uint log_level, ulong time_since_epoch, ulong thread_id) {
    callback(payload_str, formatted_str, logger_name, log_level, time_since_epoch, thread_id);
  }

  public delegate void SwigDelegateNlcLoggingCallback_0(string payload_str, string formatted_str, string logger_name, uint log_level, ulong time_since_epoch, ulong thread_id);

  private SwigDelegateNlcLoggingCallback_0 swigDelegate0;

  /// <summary>
  /// These types must match callback's parameters exactly, or the override is not found and no
  /// delegate is connected.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(string), typeof(string), typeof(string), typeof(uint), typeof(ulong), typeof(ulong) };
}

}
