/*
 * Bit values in which TxRx (0x03) equals Tx combined with Rx.
 */
namespace Nlc {
  public enum ObjectPdoAccessAttribute {
    Tx = 0x01,
    Rx = 0x02,
    TxRx = 0x03,
    No = 0x00 
  }

}
