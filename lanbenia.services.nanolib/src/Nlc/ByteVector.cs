/*
 * Wraps a native growable byte vector that is filled with Add and read by index, as an array, or
 * by enumeration. Every element read is a native call, so ToArray and enumeration make one call
 * per byte besides the size reads. The parameterless constructor creates the vector and owns it,
 * and the IEnumerable constructor builds on it and appends each byte in order.
 */
namespace Nlc {
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Native vector of bytes.
/// </summary>
public class ByteVector : IDisposable, IEnumerable<byte> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ByteVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ByteVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ByteVector() {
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
          NanolibPINVOKE.delete_ByteVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ByteVector() : this(NanolibPINVOKE.new_ByteVector__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies every element of c into a new native vector.
  /// </summary>
  public ByteVector(IEnumerable<byte> c) : this() {
    // The null check runs after the native vector has already been created by this().
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (byte element in c) {
      this.Add(element);
    }
  }

  public int Count {
    get {
      return (int)NanolibPINVOKE.ByteVector_size(swigCPtr);
    }
  }

  /// <summary>
  /// An index outside 0..Count-1 surfaces as ArgumentOutOfRangeException from the native side.
  /// </summary>
  public byte this[int index] {
    get {
      // The byte comes back by value, so nothing here borrows native memory.
      byte ret = NanolibPINVOKE.ByteVector_getitemcopy(swigCPtr, index);
      if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(byte x) {
    NanolibPINVOKE.ByteVector_Add(swigCPtr, x);
    // A native failure on Add is thrown only after the call returns.
    if (NanolibPINVOKE.SWIGPendingException.Pending) throw NanolibPINVOKE.SWIGPendingException.Retrieve();
  }

  public byte[] ToArray() {
    // Count is read once here; for a size of 4 this makes four indexer calls and copies the bytes
    // in order.
    byte[] array = new byte[Count];
    for (int i = 0; i < array.Length; i++) {
      array[i] = this[i];
    }
    return array;
  }

  /// <summary>
  /// Walks the elements by index, reading the size anew on each step.
  /// </summary>
  public IEnumerator<byte> GetEnumerator() {
    // Count is queried on every step, so a byte added during enumeration is also visited.
    for (int i = 0; i < Count; i++) {
      yield return this[i];
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }
}

}
