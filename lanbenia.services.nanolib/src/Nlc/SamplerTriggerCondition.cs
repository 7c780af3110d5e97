/*
 * Trigger conditions stored as byte codes: TC_FALSE and TC_TRUE are 0x00 and 0x01, and the bit,
 * comparison and edge conditions run from 0x10 upward.
 */
namespace Nlc {
  public enum SamplerTriggerCondition : byte {
    TC_FALSE = 0x00,
    TC_TRUE = 0x01,
    TC_SET = 0x10,
    TC_CLEAR = 0x11,
    TC_RISING_EDGE = 0x12,
    TC_FALLING_EDGE = 0x13,
    TC_BIT_TOGGLE = 0x14,
    TC_GREATER = 0x15,
    TC_GREATER_OR_EQUAL = 0x16,
    TC_LESS = 0x17,
    TC_LESS_OR_EQUAL = 0x18,
    TC_EQUAL = 0x19,
    TC_NOT_EQUAL = 0x1A,
    TC_ONE_EDGE = 0x1B,
    TC_MULTI_EDGE = 0x1C 
  }

}
