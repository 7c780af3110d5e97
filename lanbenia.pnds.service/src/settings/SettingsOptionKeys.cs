/*
 * Constant keys used to build the menu in SettingsService, to look options up through its indexer
 * and in change messages. Each value equals its constant's name, and the same strings are the keys
 * in the JSON settings file.
 */
namespace lanbenia.pnds.service.settings
{
    /// <summary>
    /// The keys of the settings options that the code reads.
    /// </summary>
    public static class SettingsOptionKeys
    {
        public const string Theme = "Theme";
        public const string DocumentPath = "DocumentPath";
        public const string PollingInterval = "PollingInterval";
        public const string ShowOutdatedFirmwareMessage = "ShowOutdatedFirmwareMessage";
        public const string WorkDeskOdPrefix = "WorkDeskOdPrefix";
        public const string NanoJWorkspace = "NanoJWorkspace";
        public const string NanoJCommandExecutionDelay = "NanoJCommandExecutionDelay";
        public const string NanoJExtendedWorkspaceFolderStructure = "NanoJExtendedWorkspaceFolderStructure";
    }
}
