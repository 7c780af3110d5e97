using System;

using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph
{
    /// <summary>
    /// A directed link drawn between an output <see cref="ScriptConnectorViewModel"/>
    /// (source) and an input <see cref="ScriptConnectorViewModel"/> (target). The connection
    /// flips both endpoint's <see cref="ScriptConnectorViewModel.IsConnected"/> flag so the
    /// slot visuals reflect the occupied state.
    /// </summary>
    public class ScriptConnectionViewModel : ObservableObject
    {
        public ScriptConnectorViewModel Source { get; }
        public ScriptConnectorViewModel Target { get; }

        private bool _isHidden;
        public bool IsHidden
        {
            get => _isHidden;
            set => SetProperty(ref _isHidden, value);
        }

        public ScriptConnectionViewModel(ScriptConnectorViewModel source, ScriptConnectorViewModel target)
        {
            // Both endpoints are required because the constructor marks them as occupied.
            Source = source ?? throw new ArgumentNullException(nameof(source));
            Target = target ?? throw new ArgumentNullException(nameof(target));

            // The flags are only ever set here; nothing in this class clears them, so hiding the
            // connection leaves both slots marked connected.
            source.IsConnected = true;
            target.IsConnected = true;
        }
    }
}
