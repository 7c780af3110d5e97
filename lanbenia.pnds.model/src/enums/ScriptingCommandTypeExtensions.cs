/*
 * Exposes the shared EnumTranslation key and display text helpers as extension methods on
 * ScriptingCommandType, with keys like "ScriptingCommandType_Member".
 */
using lanbenia.pnds.model.Properties;
using System.Resources;

namespace lanbenia.pnds.model.enums;

public static class ScriptingCommandTypeExtensions
{
    public static string GetResourceKey(this ScriptingCommandType type)
    {
        return EnumTranslation.GetResourceKey(type);
    }

    public static string? GetDescriptionTranslated(this ScriptingCommandType type)
    {
        return EnumTranslation.GetDescriptionTranslated(type);
    }
}
