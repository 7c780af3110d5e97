namespace Nlc {
using System.Runtime.InteropServices;

/// <summary>
/// Handle of a device added to NanoLib. It crosses to native code by value, so its layout is the
/// native one: a single unsigned 32-bit number.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DeviceHandle {
  private uint handle;

  public uint get() {
    return handle;
  }
}

}
