using System;

using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph
{
    /// <summary>
    /// Wrapper node for a single switch case (optionally the default case).
    /// Shows the case title and condition of the underlying case.
    /// </summary>
    public class SwitchCaseNodeViewModel : ScriptNodeBaseViewModel
    {
        /// <summary>
        /// Underlying model case.
        /// </summary>
        public ScriptingSwitchCase Case { get; }

        /// <summary>
        /// Parent switch of this case.
        /// </summary>
        public ScriptingSwitch ParentSwitch { get; }

        /// <summary>
        /// True if this wrapper represents the special default case.
        /// </summary>
        public bool IsDefaultCase { get; }

        /// <summary>
        /// Title shown to the user. Draws from <see cref="Case"/>.UserRepresentation, falling
        /// back to <see cref="Case"/>.Representation when no override is set.
        /// </summary>
        public override string Title
        {
            get
            {
                // Whitespace-only user text counts as unset, so the title falls back to the case's
                // Representation.
                if (!string.IsNullOrWhiteSpace(Case.UserRepresentation))
                {
                    return Case.UserRepresentation;
                }
                return Case.Representation;
            }
        }

        /// <summary>
        /// Condition text (<see cref="Case"/>'s Representation).
        /// </summary>
        public string Condition
        {
            get
            {
                // The condition is the internal Representation, never the user override, so
                // renaming a case does not change the condition it shows.
                return Case.Representation;
            }
        }

        public override string Representation
        {
            get
            {
                return Case.Representation;
            }
        }
        /// <summary>
        /// User-facing display text shown in the node Title. Empty falls back to
        /// <see cref="Representation"/>.
        /// </summary>
        public override string UserRepresentation
        {
            get
            {
                return Case.UserRepresentation;
            }
        }

        public override ScriptingNodeType NodeType
        {
            get
            {
                return ScriptingNodeType.SwitchCase;
            }
        }

        /// <summary>
        /// Case nodes are synthesized wrappers with no persistence; the user must move them
        /// by dragging their parent switch node instead.
        /// </summary>
        public override bool IsDraggable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Case wrappers support inline rename; the underlying write-back is the
        /// <c>UserRepresentation</c> of the <see cref="ScriptingSwitchCase"/>.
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
            // Writes to the model case, which is shared with ParentSwitch, so the switch's own
            // data changes directly.
            Case.UserRepresentation = newTitle;
        }

        /// <summary>
        /// Order number of the underlying case inside the parent switch.
        /// </summary>
        public int CaseOrderNo
        {
            get
            {
                return Case.CaseOrderNo;
            }
        }

        /// <summary>
        /// Creates a new case node view-model.
        /// </summary>
        /// <param name="switchCase">Model case.</param>
        /// <param name="parentSwitch">Parent switch element.</param>
        /// <param name="isDefaultCase">True if this wrapper represents the default case.</param>
        public SwitchCaseNodeViewModel(ScriptingSwitchCase switchCase, ScriptingSwitch parentSwitch, bool isDefaultCase = false)
            : base()
        {
            // Both references are required because Title and Condition read Case without null
            // checks.
            Case = switchCase ?? throw new ArgumentNullException(nameof(switchCase));
            ParentSwitch = parentSwitch ?? throw new ArgumentNullException(nameof(parentSwitch));
            // This flag is given by the caller, not taken from the case, so the caller must pass
            // true for the default case.
            IsDefaultCase = isDefaultCase;
        }
    }
}
