/*
 * Stages reported while transferring data, from FileOpen (0) to Finished (4).
 */
namespace Nlc {
  public enum DataTransferInfo {
    FileOpen = 0,
    Init = 1,
    Progress = 2,
    Reboot = 3,
    Finished = 4 
  }

}
