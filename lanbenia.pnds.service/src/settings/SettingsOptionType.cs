/*
 * Kinds of settings entries: value inputs, list, checkbox, path, and two heading levels.
 */
namespace lanbenia.pnds.service.settings
{
    public enum SettingsOptionType
    {
        Text,
        Int,
        Double,
        List,
        Checkbox,
        Path,
        Header1,
        Header2,
    }
}
