/*
 * Holds a HandleRef around a pointer passed in by the Nlc interop code, so that the pointer can be
 * handed back to native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Nlc {

public class SWIGTYPE_p_nlc__BusHwOptionT_std__string_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_nlc__BusHwOptionT_std__string_t(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_nlc__BusHwOptionT_std__string_t() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_nlc__BusHwOptionT_std__string_t obj) {
    // A null wrapper gives a zero pointer rather than an exception.
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the same handle as getCPtr and leaves the stored pointer in place.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_nlc__BusHwOptionT_std__string_t obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
