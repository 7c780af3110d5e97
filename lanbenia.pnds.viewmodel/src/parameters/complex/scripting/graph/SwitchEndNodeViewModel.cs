using System;
using System.Collections.ObjectModel;
using System.Windows;

using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.viewmodel.Properties;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph
{
    /// <summary>
    /// Node marking the endpoint of a switch element's flow. Carries one input per case.
    /// </summary>
    public class SwitchEndNodeViewModel : ScriptNodeBaseViewModel
    {
        /// <summary>
        /// Underlying model node.
        /// </summary>
        public ScriptingSwitchEnd SwitchEnd { get; }

        public override string Title
        {
            get
            {
                // Whitespace-only user text counts as unset and falls back to the model
                // Representation.
                if (!string.IsNullOrWhiteSpace(SwitchEnd.UserRepresentation))
                {
                    return SwitchEnd.UserRepresentation;
                }
                return SwitchEnd.Representation;
            }
        }

        /// <summary>
        /// Internal Representation passes through from the underlying <see cref="SwitchEnd"/>.
        /// </summary>
        public override string Representation => SwitchEnd.Representation;

        /// <summary>
        /// User-facing display text passes through from the underlying <see cref="SwitchEnd"/>.
        /// </summary>
        public override string UserRepresentation => SwitchEnd.UserRepresentation;

        public override ScriptingNodeType NodeType
        {
            get
            {
                return ScriptingNodeType.SwitchEnd;
            }
        }

        /// <summary>
        /// Synthesized endpoint node; the model has no persistable Location and the position
        /// must stay derived from the associated switch.
        /// </summary>
        public override bool IsDraggable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// <see cref="SwitchEndNodeViewModel"/> supports inline rename; the underlying
        /// <see cref="ScriptingSwitchEnd"/> carries a settable <c>UserRepresentation</c>.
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
            SwitchEnd.UserRepresentation = newTitle;
        }

        /// <summary>
        /// Input connectors of this node, one per case.
        /// </summary>
        /// <remarks>
        /// The collection instance is created once in the constructor and stays stable
        /// for the lifetime of the node.
        /// </remarks>
        public ObservableCollection<ScriptConnectorViewModel> Inputs { get; }

        /// <summary>
        /// Creates a new switch-end node view-model with the given input count.
        /// </summary>
        /// <param name="switchEnd">Model node.</param>
        /// <param name="caseCount">Number of case inputs (must be &gt;= 1).</param>
        public SwitchEndNodeViewModel(ScriptingSwitchEnd switchEnd, int caseCount)
            : base()
        {
            SwitchEnd = switchEnd ?? throw new ArgumentNullException(nameof(switchEnd));
            // At least one case input is required, because every switch carries a default case
            // that must join the end node.
            if (caseCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(caseCount), Resources.ScriptingModule_SwitchEndNodeViewModel_CaseCount_Message);
            }

            Inputs = new ObservableCollection<ScriptConnectorViewModel>();
            // Connectors are positional: index i is meant to receive the flow of the switch's i-th
            // case.
            for (int i = 0; i < caseCount; i++)
            {
                Inputs.Add(new ScriptConnectorViewModel { IsInput = true });
            }
        }
    }
}
