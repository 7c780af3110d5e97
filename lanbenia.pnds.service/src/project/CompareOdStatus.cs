/*
 * Result of comparing OD values in a file against the device.
 */
namespace lanbenia.pnds.service.project;

public enum CompareOdStatus
{
    Valid,
    CommonOd,
    InvalidOdFile,
    OdFileNotForDevice,
}
