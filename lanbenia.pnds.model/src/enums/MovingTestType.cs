namespace lanbenia.pnds.model.enums;

/// <summary>
/// Mode of a moving test.
/// </summary>
public enum MovingTestType
{
    PositionAbsolute = 0,
    PositionRelative,
    Velocity,
    Torque,
    VelocityProfile,
    OneStepPositionAbsolute,
    OneStepPositionRelative,
    TorqueMode
}
