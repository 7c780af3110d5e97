/*
 * Settings entry kinds: subsettings menu, text, integer, list, boolean or hidden.
 */
namespace lanbenia.pnds.viewmodel.application.settings;

public enum SettingsType
{
    SubsettingsMenu,
    Text,
    Int,
    List,
    Boolean,
    Hidden,
}
