/*
 * Modules a log entry can belong to, numbered from NanolibCore (0).
 */
namespace Nlc {
  public enum LogModule : uint {
    NanolibCore = 0,
    NanolibCANopen,
    NanolibModbus,
    NanolibEtherCAT,
    NanolibRest,
    NanolibUSB 
  }

}
