namespace Nlc {
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Native map of strings to strings. Keys and values are copied out on each read.
/// </summary>
public class StringStringMap : IDisposable, IEnumerable<KeyValuePair<string, string>> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal StringStringMap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(StringStringMap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~StringStringMap() {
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
          NanolibPINVOKE.delete_StringStringMap(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// A missing key surfaces as the exception that native code reports for it.
  /// </summary>
  public string this[string key] {
    get {
      string ret = NanolibPINVOKE.StringStringMap_getitem(swigCPtr, key);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public int Count {
    get {
      return (int)NanolibPINVOKE.StringStringMap_size(swigCPtr);
    }
  }

  /// <summary>
  /// The keys in the map's order, walked with a native iterator that is freed afterwards.
  /// </summary>
  public ICollection<string> Keys {
    get {
      ICollection<string> keys = new List<string>();
      int size = this.Count;
      if (size > 0) {
        IntPtr iter = NanolibPINVOKE.StringStringMap_create_iterator_begin(swigCPtr);
        for (int i = 0; i < size; i++) {
          keys.Add(NanolibPINVOKE.StringStringMap_get_next_key(swigCPtr, iter));
        }
        NanolibPINVOKE.StringStringMap_destroy_iterator(swigCPtr, iter);
      }
      return keys;
    }
  }

  public ICollection<string> Values {
    get {
      ICollection<string> vals = new List<string>();
      foreach (KeyValuePair<string, string> pair in this) {
        vals.Add(pair.Value);
      }
      return vals;
    }
  }

  public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
    foreach (string key in Keys) {
      yield return new KeyValuePair<string, string>(key, this[key]);
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }
}

}
