/*
 * Sampler lifecycle states, numbered 0 to 6 from Unconfigured to Cancelled.
 */
namespace Nlc {
  public enum SamplerState {
    Unconfigured = 0,
    Configured,
    Ready,
    Running,
    Completed,
    Failed,
    Cancelled 
  }

}
