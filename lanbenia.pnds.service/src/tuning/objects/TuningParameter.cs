/*
 * Only Value, IsLinked, IsEnabled, HasErrors and HasWarnings raise change notifications, and only
 * when the new value differs; the other properties are plain auto-properties. Index and SubIndex
 * are the key that TuningService and TuningGroup use to match parameters.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.service.tuning.objects
{
    /// <summary>
    /// One tuning parameter: the object dictionary address it is written to, its value, and the
    /// parameter it may be linked to.
    /// </summary>
    public class TuningParameter : ObservableObject
    {
        private uint _value;
        private bool _isLinked;
        /// <summary>
        /// Parameters start out enabled.
        /// </summary>
        private bool _isEnabled = true;
        private bool _hasErrors;
        private bool _hasWarnings;

        public ushort Index { get; set; }

        public byte SubIndex { get; set; }

        public string ShortName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public uint Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public bool IsAllowedLinking { get; set; }

        /// <summary>
        /// Together with LinkedSubIndex, this holds the address of the linked parameter; this class
        /// only stores that address and copies no values itself.
        /// </summary>
        public ushort LinkedIndex { get; set; }

        public byte LinkedSubIndex { get; set; }

        public bool IsLinked
        {
            get => _isLinked;
            set => SetProperty(ref _isLinked, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }

        public bool HasWarnings
        {
            get => _hasWarnings;
            set => SetProperty(ref _hasWarnings, value);
        }

        public string ErrorMessage { get; set; } = string.Empty;

        public string WarningMessage { get; set; } = string.Empty;
    }
}
