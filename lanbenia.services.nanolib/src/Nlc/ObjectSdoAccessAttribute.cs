/*
 * Bit values in which ReadWrite (0x03) equals ReadOnly combined with WriteOnly.
 */
namespace Nlc {
  public enum ObjectSdoAccessAttribute {
    ReadOnly = 0x01,
    WriteOnly = 0x02,
    ReadWrite = 0x03,
    NoAccess = 0x00 
  }

}
