using System.ComponentModel;

namespace lanbenia.pnds.model.enums;

/// <summary>
/// The control a property of a properties list is shown with. A property key/value pair carries the
/// description as its PropertyType text.
/// </summary>
public enum PropertyTypeEnum
{
    [Description("Textbox")]
    Textbox,

    [Description("Combobox")]
    Combobox,

    [Description("Checkbox")]
    Checkbox,

    [Description("Bool")]
    Bool,

    [Description("ListType")]
    ListType,

    [Description("Button")]
    Button,

    [Description("ColorRange")]
    ColorRange,

    [Description("Switch")]
    Switch
}
