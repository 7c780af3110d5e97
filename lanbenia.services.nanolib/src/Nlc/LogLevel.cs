/*
 * Log severities from Trace (0) to Off (6); n_levels equals seven.
 */
namespace Nlc {
  public enum LogLevel : uint {
    Trace = 0,
    Debug,
    Info,
    Warning,
    Error,
    Critical,
    Off,
    n_levels 
  }

}
