/*
 * Stages reported during a bus scan, from Start (0) to Finished (3).
 */
namespace Nlc {
  public enum BusScanInfo {
    Start = 0,
    Progress = 1,
    FoundDevice = 2,
    Finished = 3 
  }

}
