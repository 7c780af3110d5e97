using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.pnds.viewmodel.application.startup.guided
{
    /// <summary>
    /// Beobachtbares Container-Modell für eine Bus-Schnittstelle im Guided-Setup.
    /// </summary>
    public partial class ObservableAdapterInfo : ObservableObject
    {
        /// <summary>
        /// The text properties start empty rather than null. Adapter stays null for a placeholder
        /// entry.
        /// </summary>
        [ObservableProperty]
        private string _name = string.Empty;
        [ObservableProperty]
        private string _status = string.Empty;
        [ObservableProperty]
        private string _type = string.Empty;
        [ObservableProperty]
        private bool _isUnreachable;

        /// <summary>
        /// Eingebundener Bus-Adapter oder <c>null</c> bei leerem Platzhalter
        /// </summary>
        public IBusAdapter? Adapter { get; set; }
    }
}
