namespace lanbenia.pnds.service.settings
{
    /// <summary>
    /// Sent by the settings service when the option with this key takes a new value.
    /// </summary>
    public class SettingsOptionChangedMessage<T>
    {
        public SettingsOptionChangedMessage(string key, T value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public T Value { get; }
    }
}
