/*
 * Exposes the shared EnumTranslation key and display text helpers as extension methods on
 * ScriptingFormat, with keys like "ScriptingFormat_Member".
 */
using lanbenia.pnds.model.Properties;
using System.Resources;

namespace lanbenia.pnds.model.enums;

public static class ScriptingFormatExtensions
{
    public static string GetResourceKey(this ScriptingFormat format)
    {
        return EnumTranslation.GetResourceKey(format);
    }

    public static string? GetDescriptionTranslated(this ScriptingFormat format)
    {
        return EnumTranslation.GetDescriptionTranslated(format);
    }
}
