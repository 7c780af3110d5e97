using System;

using lanbenia.pnds.viewmodel.parameters.complex;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph
{
    /// <summary>
    /// Event payload raised by the graph views when a palette node type has been dropped onto
    /// the graph. Carries the target context resolved from the drop location; the parent VM
    /// dispatches the appropriate creation + placement action.
    /// </summary>
    public sealed class ScriptPaletteDropEventArgs : EventArgs
    {
        /// <summary>
        /// The palette node type that was dropped.
        /// </summary>
        public ScriptPaletteNodeType NodeType { get; }

        /// <summary>
        /// The regular node after which the new node should be inserted.
        /// <c>null</c> when the drop targeted a switch-case area.
        /// </summary>
        public ScriptNodeBaseViewModel InsertAfterNode { get; }

        /// <summary>
        /// The case node within whose area the drop occurred.
        /// <c>null</c> when the drop targeted a regular-node area.
        /// </summary>
        public SwitchCaseNodeViewModel TargetCaseNode { get; }

        /// <summary>
        /// The switch node whose empty (no-case) area was targeted.
        /// Non-null only when the drop landed in the empty region of a switch element with zero cases.
        /// When set, <see cref="InsertAfterNode"/> holds the <c>ScriptingSwitch</c> element and the
        /// new case must be added to that switch rather than as an independent insert.
        /// </summary>
        public SwitchNodeViewModel TargetSwitchNode { get; }

        /// <summary>
        /// The group node whose empty body was targeted (no children yet). When set, the
        /// drop creates a new child element assigned to this group's <c>GroupId</c>.
        /// </summary>
        public GroupNodeViewModel TargetGroupNode { get; }

        /// <summary>
        /// Creates the event payload.
        /// </summary>
        public ScriptPaletteDropEventArgs(ScriptPaletteNodeType nodeType, ScriptNodeBaseViewModel insertAfterNode, SwitchCaseNodeViewModel targetCaseNode, SwitchNodeViewModel targetSwitchNode = null, GroupNodeViewModel targetGroupNode = null)
        {
            // The switch and group targets default to null, so callers that target a regular node
            // or case pass only the first three values.
            NodeType = nodeType;
            InsertAfterNode = insertAfterNode;
            // At most one of the case, switch and group targets is meant to be set; the parent
            // view model picks its action from whichever one is present.
            TargetCaseNode = targetCaseNode;
            TargetSwitchNode = targetSwitchNode;
            TargetGroupNode = targetGroupNode;
        }
    }
}
