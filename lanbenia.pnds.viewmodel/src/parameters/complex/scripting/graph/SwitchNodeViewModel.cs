using System;
using System.Collections.ObjectModel;
using System.Windows;

using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph
{
    /// <summary>
    /// Head node of a switch element in the graph. Carries one output per case of the switch
    /// (including the default case). The body is rendered separately via its wrapper case / end nodes.
    /// </summary>
    public class SwitchNodeViewModel : ScriptNodeBaseViewModel
    {
        /// <summary>
        /// Underlying model switch element.
        /// </summary>
        public ScriptingSwitch Switch { get; }

        /// <summary>
        /// Title is the switch element's UserRepresentation, falling back to its
        /// Representation when no custom text is set.
        /// </summary>
        public override string Title
        {
            get
            {
                // Whitespace-only user text counts as unset and falls back to the Representation.
                if (!string.IsNullOrWhiteSpace(Switch.UserRepresentation))
                {
                    return Switch.UserRepresentation;
                }
                return Switch.Representation;
            }
        }

        /// <summary>
        /// Internal Representation passes through from the underlying <see cref="Switch"/>.
        /// </summary>
        public override string Representation => Switch.Representation;

        /// <summary>
        /// User-facing display text passes through from the underlying <see cref="Switch"/>.
        /// </summary>
        public override string UserRepresentation => Switch.UserRepresentation;

        public override ScriptingNodeType NodeType
        {
            get
            {
                return ScriptingNodeType.Switch;
            }
        }

        /// <summary>
        /// <see cref="SwitchNodeViewModel"/> supports inline rename; the underlying
        /// <see cref="ScriptingSwitch"/> carries a settable <c>UserRepresentation</c>.
        /// </summary>
        public override bool CanRename
        {
            get
            {
                return true;
            }
        }

        protected override void ApplyRename(string newTitle)
        {
            Switch.UserRepresentation = newTitle;
        }

        /// <summary>
        /// Order number of the switch element on the current depth.
        /// </summary>
        public int OrderNo
        {
            get
            {
                return Switch.OrderNo;
            }
        }

        /// <summary>
        /// Outputs of this node (one per case, including the default case).
        /// </summary>
        public ObservableCollection<ScriptConnectorViewModel> Outputs { get; }

        /// <summary>
        /// Creates a new switch node view-model.
        /// </summary>
        public SwitchNodeViewModel(ScriptingSwitch scriptingSwitch)
            : base()
        {
            Switch = scriptingSwitch ?? throw new ArgumentNullException(nameof(scriptingSwitch));

            // Outputs is filled once here; cases added to the switch later are not reflected
            // unless the node is rebuilt.
            Outputs = new ObservableCollection<ScriptConnectorViewModel>();
            // one output per entry of AllCases (total = AllCases.Count)
            foreach (ScriptingSwitchCase c in scriptingSwitch.AllCases)
            {
                // One connector per entry of AllCases, in the same order, so output index i
                // corresponds to case i.
                Outputs.Add(new ScriptConnectorViewModel { IsInput = false });
            }
        }
    }
}
