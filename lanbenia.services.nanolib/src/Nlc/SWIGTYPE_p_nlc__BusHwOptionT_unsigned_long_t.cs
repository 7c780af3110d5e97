/*
 * Holds a HandleRef around a pointer passed in by the Nlc interop code, which reads it back for
 * native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Nlc {

public class SWIGTYPE_p_nlc__BusHwOptionT_unsigned_long_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_nlc__BusHwOptionT_unsigned_long_t(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_nlc__BusHwOptionT_unsigned_long_t() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_nlc__BusHwOptionT_unsigned_long_t obj) {
    // A null wrapper maps to a HandleRef with a zero pointer instead of throwing.
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Behaves exactly like getCPtr; the stored handle is neither changed nor cleared.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_nlc__BusHwOptionT_unsigned_long_t obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
