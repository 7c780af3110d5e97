namespace lanbenia.pnds.model.enums;

/// <summary>
/// Condition of an oscilloscope start or stop trigger. The device conditions carry the codes of
/// the device sampler (false 0x00, true 0x01, bit set 0x10, bit clear 0x11, rising 0x12,
/// falling 0x13, toggle 0x14); Manual and MotionTestActiveStepEqual are decided by the program.
/// </summary>
public enum OscilloscopeTriggerCondition : byte
{
    AlwaysFalse = 0x00,
    AlwaysTrue = 0x01,
    BitwiseWhenTrue = 0x10,
    BitwiseWhenFalse = 0x11,
    BitwiseRisingEdge = 0x12,
    BitwiseFallingEdge = 0x13,
    BitwiseAnyEdge = 0x14,
    Manual = 0x80,
    MotionTestActiveStepEqual = 0x81,
    // Any data written / any data changed: named so that the trigger selection can leave them out.
    DataWritten = 0x82,
    DataChanged = 0x83
}
