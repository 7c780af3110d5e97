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

    // The controls the add-parameter command names after the value kind the parameters wizard
    // gives for each control: boolean for one LED, raw for text, enum for eight LEDs, scaled for
    // monitor text.
    CheckBox = Led1,
    ScaledLabel = Text,
    ComboBox = Led8,
    RunningLabel = MonitorText
}
