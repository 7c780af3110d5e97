namespace Nlc {
using System;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// Receives sampler state changes, the last error and the data collected so far.
/// Derive from it and override notify: the constructor hands native code a delegate for each
/// overridden method (SWIG director), and native code calls back through it.
/// </summary>
public class SamplerNotify : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SamplerNotify(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SamplerNotify obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SamplerNotify() {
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
          NanolibPINVOKE.delete_SamplerNotify(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual void notify(ResultVoid lastError, SamplerState samplerState, SampleDataVector sampleDatas, long applicationData) {
    NanolibPINVOKE.SamplerNotify_notify(swigCPtr, ResultVoid.getCPtr(lastError), (int)samplerState, SampleDataVector.getCPtr(sampleDatas), applicationData);
  }

  public SamplerNotify() : this(NanolibPINVOKE.new_SamplerNotify(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// The delegate is kept in a field: native code holds only its function pointer. A method not
  /// overridden passes null, and native code then runs its own implementation.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("notify", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateSamplerNotify_0(SwigDirectorMethodnotify);
    NanolibPINVOKE.SamplerNotify_director_connect(swigCPtr, swigDelegate0);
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
      if (methodInfo.IsVirtual && (methodInfo.DeclaringType.IsSubclassOf(typeof(SamplerNotify))) &&
          methodInfo.DeclaringType != methodInfo.GetBaseDefinition().DeclaringType) {
        return true;
      }
    }
    return false;
  }

  private void SwigDirectorMethodnotify(IntPtr lastError, int samplerState, IntPtr sampleDatas, long applicationData) {
    notify(new ResultVoid(lastError, false), (SamplerState)samplerState, new SampleDataVector(sampleDatas, false), applicationData);
  }

  public delegate void SwigDelegateSamplerNotify_0(IntPtr lastError, int samplerState, IntPtr sampleDatas, long applicationData);

  private SwigDelegateSamplerNotify_0 swigDelegate0;

  private static Type[] swigMethodTypes0 = new Type[] { typeof(ResultVoid), typeof(SamplerState), typeof(SampleDataVector), typeof(long) };
}

}
