/*
 * Holds a HandleRef around a pointer that the Nlc interop code passes in, and hands it back for
 * native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Nlc {

public class SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t obj) {
    // A null wrapper maps to a HandleRef with a zero pointer, so callers can pass null through.
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Gives the same result as getCPtr; the wrapper keeps its pointer afterwards.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_nlc__BusHwOptionT_unsigned_int_t obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
