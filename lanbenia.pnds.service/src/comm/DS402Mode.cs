/*
 * DS402 modes of operation as signed bytes: the two negative values are extra modes, and zero
 * means no mode is assigned.
 */
namespace lanbenia.pnds.service.comm;

public enum DS402Mode : sbyte
{
    AutoSetup = -2,
    ClockDirection = -1,
    NoChangeNoAssigned = 0,
    ProfilePosition = 1,
    VelocityMode = 2,
    ProfileVelocity = 3,
    ProfileTorque = 4,
    Reserved = 5,
    Homing = 6,
    InterpolatedPosition = 7,
    CyclicSynchronousPosition = 8,
    CyclicSynchronousVelocity = 9,
    CyclicSynchronousTorque = 10,
}
