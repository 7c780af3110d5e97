using System.ComponentModel;

namespace lanbenia.pnds.service.modules.nanoj.enums;

/// <summary>
/// VisualComponents - and the TemplateFiles used within/for the NanoJ Wizard.
/// Based on NanoJVisualComponent Class from the .NET Service Prototype.
/// </summary>
public enum NanoJVisualComponents
{
    // Text at GUI - file NanoJ_NG_TextBox.cs
    [Description("Text")] NG_TextBox,
    // Selection at GUI - file NanoJ_NG_CombBox.cs
    [Description("Selection")] NG_CombBox,
    // Bit Selection at GUI - file NanoJ_NG_8Din.cs
    [Description("Bit Selection")] NG_8Din

}
