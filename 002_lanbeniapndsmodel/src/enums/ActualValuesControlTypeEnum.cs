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
    MonitorText,

    // The names the actual values wizard and the add-parameter command use for the same controls.
    Undefined = Unknown,
    None = Unknown,
    BaseTextControl = Text,
    SingleLedControl = Led1,
    MultipleLedControl = Led8,
    MonitorTextValuesControl = MonitorText,

    // The kinds of value an added parameter shows: a boolean on one LED, numbers and enums as text.
    CheckBox = Led1,
    RunningLabel = Text,
    ScaledLabel = Text,
    ComboBox = Text
}
