using System.ComponentModel;

namespace lanbenia.pnds.model.enums;

/// <summary>
/// Unit of a data entry value; the description is the text shown after the value.
/// </summary>
public enum Unit
{
    [Description("")]
    NoUnit = 0,

    [Description("qc")]
    Qc
}
