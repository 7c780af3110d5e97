namespace Nlc {
using System;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// Receives the progress of a firmware, bootloader or NanoJ transfer.
/// Derive from it and override callback: the constructor hands native code a delegate for each
/// overridden method (SWIG director), and native code calls back through it.
/// </summary>
public class NlcDataTransferCallback : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal NlcDataTransferCallback(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(NlcDataTransferCallback obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~NlcDataTransferCallback() {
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
          NanolibPINVOKE.delete_NlcDataTransferCallback(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual ResultVoid callback(DataTransferInfo info, int data) {
    return new ResultVoid(NanolibPINVOKE.NlcDataTransferCallback_callback(swigCPtr, (int)info, data), true);
  }

  public NlcDataTransferCallback() : this(NanolibPINVOKE.new_NlcDataTransferCallback(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// The delegate is kept in a field: native code holds only its function pointer. A method not
  /// overridden passes null, and native code then runs its own implementation.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("callback", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateNlcDataTransferCallback_0(SwigDirectorMethodcallback);
    NanolibPINVOKE.NlcDataTransferCallback_director_connect(swigCPtr, swigDelegate0);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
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
      if (methodInfo.IsVirtual && (methodInfo.DeclaringType.IsSubclassOf(typeof(NlcDataTransferCallback))) &&
          methodInfo.DeclaringType != methodInfo.GetBaseDefinition().DeclaringType) {
        return true;
      }
    }
    return false;
  }

  private IntPtr SwigDirectorMethodcallback(int info, int data) {
    return ResultVoid.getCPtr(callback((DataTransferInfo)info, data)).Handle;
  }

  public delegate IntPtr SwigDelegateNlcDataTransferCallback_0(int info, int data);

  private SwigDelegateNlcDataTransferCallback_0 swigDelegate0;

  private static Type[] swigMethodTypes0 = new Type[] { typeof(DataTransferInfo), typeof(int) };
}

}
