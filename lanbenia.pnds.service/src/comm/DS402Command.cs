/*
 * Named DS402 command values, stored as unsigned 16-bit numbers.
 */
namespace lanbenia.pnds.service.comm;

public enum DS402Command : ushort
{
    Shutdown = 6,
    SwitchOn = 7,
    DisableVoltage = 4,
    QuickStop = 2,
    DisableOperation = 7,
    EnableOperation = 15,
}
