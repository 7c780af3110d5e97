namespace Nlc {
using System.Runtime.InteropServices;

/// <summary>
/// Address of an object dictionary entry. It crosses to native code by value, so its layout is
/// the native one: a 16-bit index followed by an 8-bit sub-index.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct OdIndex {
  private ushort index;
  private byte subIndex;

  public OdIndex(ushort index, byte subIndex) {
    this.index = index;
    this.subIndex = subIndex;
  }

  public ushort Index {
    get {
      return index;
    }
  }

  public byte SubIndex {
    get {
      return subIndex;
    }
  }
}

}
