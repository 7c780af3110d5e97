using System;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;

using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph
{
    /// <summary>
    /// Base class for all script graph nodes. Contains only general UI properties that
    /// are common to every node type. Does not carry any element-specific state.
    /// </summary>
    public abstract class ScriptNodeBaseViewModel : ObservableObject
    {
        private Point _location;
        private Size _size;
        private bool _isSelected;
        private bool _isExecuting;
        private bool _successful;
        private bool _failed;
        private bool _isRenaming;
        private bool _isDragging;
        private bool _isMultiSelected;
        private bool _isMultiDragBlocked;
        private bool _isGhost;
        private bool _isDropHighlighted;

        /// <summary>
        /// Backing field for the inline rename draft. Holds the text currently typed into the
        /// node's rename TextBox until <see cref="CommitRename"/> applies it via
        /// <see cref="ApplyRename"/>. Cancelled commits discard the draft.
        /// </summary>
        private string _renameDraft = string.Empty;

        /// <summary>
        /// Display title of this node. Derived from the enclosing element's
        /// <see cref="lanbenia.pnds.model.persistance.tree.data.ScriptingElementBase.Representation"/> (with
        /// case-specific override for <see cref="SwitchCaseNodeViewModel"/>).
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Internal Representation (nanoJ-facing identifier).
        /// </summary>
        public abstract string Representation { get; }

        /// <summary>
        /// User-facing display text. Empty falls back to <see cref="Representation"/>.
        /// </summary>
        public abstract string UserRepresentation { get; }

        /// <summary>
        /// Node type of this instance. Used by the view-model to decide whether connections starting
        /// from this node need a condition prompt.
        /// </summary>
        public abstract ScriptingNodeType NodeType { get; }

        /// <summary>
        /// <c>true</c> if this node type supports inline rename. Default: <c>false</c>.
        /// </summary>
        public virtual bool CanRename
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Raised when a rename has been committed (matched and applied to the model).
        /// </summary>
        public event EventHandler RenameCommitted;

        /// <summary>
        /// Whether this node is currently in inline-rename mode (the Title is replaced by a
        /// focused TextBox bound to <see cref="RenameDraft"/>).
        /// </summary>
        public bool IsRenaming
        {
            get
            {
                return _isRenaming;
            }
            private set
            {
                SetProperty(ref _isRenaming, value);
            }
        }

        /// <summary>
        /// Draft value of the active inline rename. Seeded with the current <see cref="Title"/>
        /// when <see cref="BeginRename"/> is called and committed/cancelled back to the model.
        /// </summary>
        public string RenameDraft
        {
            get
            {
                return _renameDraft;
            }
            set
            {
                SetProperty(ref _renameDraft, value);
            }
        }

        /// <summary>
        /// Starts inline rename for this node. Seeds <see cref="RenameDraft"/>,
        /// flips <see cref="IsRenaming"/> to <c>true</c>.
        /// </summary>
        public void BeginRename()
        {
            // Node types without rename support never enter rename mode, so CommitRename on them
            // returns at once.
            if (!CanRename)
            {
                return;
            }
            // The draft is seeded from Title, which already prefers the user text, so the box
            // opens showing what the node currently displays.
            RenameDraft = Title;
            IsRenaming = true;
        }

        /// <summary>
        /// Commits the pending rename draft and exits rename mode. The draft is trimmed; if
        /// the result equals <see cref="Representation"/> or is empty it is applied as
        /// <see cref="string.Empty"/> (reverts to default), otherwise it is applied as the
        /// new user-facing representation.
        /// </summary>
        public void CommitRename()
        {
            // Guards against a second commit, for example a LostFocus that follows an Enter, which
            // would otherwise apply and announce the rename twice.
            if (!IsRenaming)
            {
                return;
            }
            // A null draft is treated as empty, so clearing the TextBox reverts the node to its
            // default representation rather than throwing.
            string draft = (RenameDraft?.Trim()) ?? string.Empty;
            // Typing the internal representation back in is stored as empty, not as a duplicate
            // override, so the node keeps following the default text.
            string newTitle = draft == Representation ? string.Empty : draft;
            // The model is written before rename mode ends, so bindings that react to IsRenaming
            // already see the new title.
            ApplyRename(newTitle);
            IsRenaming = false;
            // Title and UserRepresentation are computed from the model, so their change must be
            // raised by hand; SetProperty never sees the write.
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(UserRepresentation));
            // Raised only after a real commit; CancelRename and a commit outside rename mode never
            // fire it.
            RenameCommitted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Discards the pending rename draft and exits rename mode without applying changes.
        /// </summary>
        public void CancelRename()
        {
            // The draft is left as it is; it is reseeded on the next BeginRename, so stale text
            // never reaches the model.
            IsRenaming = false;
        }

        /// <summary>
        /// Type-specific override: apply the new user-facing representation to the underlying model.
        /// An empty string clears the representation (reverts to the default
        /// <see cref="Representation"/>).
        /// </summary>
        /// <param name="newTitle">Trimmed new title (may be empty to clear).</param>
        protected virtual void ApplyRename(string newTitle)
        {
            // default: no model to write back to
        }

        /// <summary>
        /// Top-left location of the node on the graph canvas.
        /// </summary>
        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                SetProperty(ref _location, value);
            }
        }

        /// <summary>
        /// Rendered size of the node on the graph canvas.
        /// </summary>
        public Size Size
        {
            get
            {
                return _size;
            }
            set
            {
                SetProperty(ref _size, value);
            }
        }

        /// <summary>
        /// Center point of the node (location plus half the size).
        /// </summary>
        public Point Center
        {
            get
            {
                // Worked example: Location (100, 40) and Size (80, 30) give Center (140, 55). The
                // result is stale until Size has been set by the view.
                return new Point(Location.X + (Size.Width / 2.0), Location.Y + (Size.Height / 2.0));
            }
        }

        /// <summary>
        /// True if the node may be dragged by the user. Default: true.
        /// </summary>
        public virtual bool IsDraggable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True if the node is part of a multi-selection.
        /// Raises <c>PropertyChanged("CanDrag")</c> so the context menu can reactively hide individual drag options.
        /// </summary>
        public bool IsMultiSelected
        {
            get
            {
                return _isMultiSelected;
            }
            set
            {
                // CanDrag depends on this flag, so its change is raised only when the value
                // actually flips.
                if (SetProperty(ref _isMultiSelected, value))
                {
                    OnPropertyChanged(nameof(CanDrag));
                }
            }
        }

        /// <summary>
        /// True if the user is allowed to drag this node via context menu.
        /// </summary>
        public bool CanDrag => IsDraggable && !IsMultiSelected && !IsGhost;

        /// <summary>
        /// True if the node is currently a ghost preview.
        /// Raises <c>PropertyChanged("CanDrag")</c> so the context menu hides the drag option while the ghost is displayed.
        /// </summary>
        public bool IsGhost
        {
            get
            {
                return _isGhost;
            }
            set
            {
                // Same as IsMultiSelected: CanDrag must be re-evaluated whenever the ghost state
                // flips.
                if (SetProperty(ref _isGhost, value))
                {
                    OnPropertyChanged(nameof(CanDrag));
                }
            }
        }

        /// <summary>
        /// True while a palette node is being dragged over this node and a drop would be valid.
        /// Drives the green drop-highlight shadow in the view.
        /// </summary>
        public bool IsDropHighlighted
        {
            get
            {
                return _isDropHighlighted;
            }
            set
            {
                SetProperty(ref _isDropHighlighted, value);
            }
        }

        /// <summary>
        /// True while a manual drag is in progress.
        /// </summary>
        public bool IsDragging
        {
            get
            {
                return _isDragging;
            }
            set
            {
                SetProperty(ref _isDragging, value);
            }
        }

        /// <summary>
        /// True if manual drag was blocked for this node within a multi drag.
        /// </summary>
        public bool IsMultiDragBlocked
        {
            get
            {
                return _isMultiDragBlocked;
            }
            set
            {
                SetProperty(ref _isMultiDragBlocked, value);
            }
        }

        /// <summary>
        /// Whether the node is currently selected in the graph canvas.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Notifies only on a real change, so repeated selection sweeps do not trigger
                // redundant UI updates.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Whether the node is currently being executed by the debugger.
        /// </summary>
        public bool IsExecuting
        {
            get
            {
                return _isExecuting;
            }
            set
            {
                if (_isExecuting != value)
                {
                    _isExecuting = value;
                    OnPropertyChanged(nameof(IsExecuting));
                }
            }
        }

        /// <summary>
        /// Whether execution of this node completed successfully.
        /// </summary>
        public bool Successful
        {
            get
            {
                return _successful;
            }
            set
            {
                if (_successful != value)
                {
                    _successful = value;
                    OnPropertyChanged(nameof(Successful));
                }
            }
        }

        /// <summary>
        /// Whether execution of this node ended in error.
        /// </summary>
        public bool Failed
        {
            get
            {
                return _failed;
            }
            set
            {
                if (_failed != value)
                {
                    _failed = value;
                    OnPropertyChanged(nameof(Failed));
                }
            }
        }

        /// <summary>
        /// Input connector of this node. Always present.
        /// </summary>
        public ScriptConnectorViewModel Input { get; } = new ScriptConnectorViewModel { IsInput = true };

        /// <summary>
        /// Output connector of this node. Always present.
        /// </summary>
        public ScriptConnectorViewModel Output { get; } = new ScriptConnectorViewModel { IsInput = false };

        /// <summary>
        /// Input and Output are created by their initializers before this body runs, so they are
        /// never null in derived constructors.
        /// </summary>
        protected ScriptNodeBaseViewModel() : base()
        {
        }
    }
}
