namespace lanbenia.pnds.service.settings
{
    /// <summary>
    /// One settings option: its key, the editor kind, the value as text and the default value.
    /// </summary>
    public class SettingsOption
    {
        public string Key { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public SettingsOptionType Type { get; set; }

        public string Value { get; set; } = string.Empty;

        public object Default { get; set; } = string.Empty;
    }
}
