namespace lanbenia.pnds.model.enums;

/// <summary>
/// Control that shows a monitored actual value.
/// </summary>
public enum ActualValuesControlTypeEnum
{
    Unknown = 0,
    Text,
    Led1,
    Led8,
    MonitorText
}
