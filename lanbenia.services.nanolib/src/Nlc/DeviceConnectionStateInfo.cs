/*
 * Device link state: disconnected, connected, or connected in bootloader mode.
 */
namespace Nlc {
  public enum DeviceConnectionStateInfo {
    Disconnected = 0,
    Connected = 1,
    ConnectedBootloader = 2 
  }

}
