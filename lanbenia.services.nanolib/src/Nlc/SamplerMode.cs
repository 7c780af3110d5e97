/*
 * Sampling modes stored as a byte: Normal 0, Repetitive 1, Continuous 2.
 */
namespace Nlc {
  public enum SamplerMode : byte {
    Normal = 0,
    Repetitive,
    Continuous 
  }

}
