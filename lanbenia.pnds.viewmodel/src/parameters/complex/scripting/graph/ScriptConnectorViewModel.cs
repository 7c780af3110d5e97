using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph
{
    /// <summary>
    /// A connection slot on a node: either a target for an inbound link
    /// or a source for an outbound link. The View computes each connector's absolute position
    /// and pushes it via <see cref="Anchor"/>.
    /// </summary>
    public class ScriptConnectorViewModel : ObservableObject
    {
        /// <summary>True when this slot accepts inbound <see cref="ScriptConnectionViewModel"/>.</summary>
        public bool IsInput { get; init; }

        private Point _anchor;
        /// <summary>Absolute canvas-space coordinates of the connector point; updated by the View.</summary>
        public Point Anchor
        {
            get => _anchor;
            set => SetProperty(ref _anchor, value);
        }

        private bool _isConnected;
        /// <summary>True once a <see cref="ScriptConnectionViewModel"/> attaches to this slot.</summary>
        public bool IsConnected
        {
            get => _isConnected;
            // SetProperty notifies only on actual change, letting slot visuals bind directly to
            // this flag.
            set => SetProperty(ref _isConnected, value);
        }
    }
}
