/*
 * Immutable label and value pair, set once by the constructor.
 */
namespace lanbenia.pnds.viewmodel.application.startup.guided
{
    public class DeviceInfoField
    {
        public DeviceInfoField(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; }
        public string Value { get; }
    }
}
