/*
 * Shows one scope of a script's element tree as a flowchart of node and connection view models,
 * and turns node drags and palette drops into edits of that tree. RebuildCurrentScope takes the
 * active element list (the root list, or the group on top of the scope stack), asks the layout
 * engine for positions, and BuildFlow walks the list with an explicit frame stack. As it walks, it
 * creates nodes and wires and registers them in three lookup dictionaries. A node drag runs
 * BeginDrag, then repeated UpdateDragPreview calls that restore start positions, resolve a drop
 * target and apply a preview layout, then EndDrag and OnDragCompletedAsync. That last step commits
 * under a one-slot gate and renumbers OrderNo. Palette drags add ghost nodes that
 * EndPalettePreview removes before the drop is reported, and the add, delete, duplicate and group
 * commands raise events rather than editing the model here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.viewmodel.Properties;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Serilog;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

/// <summary>
/// ViewModel to manage the scripting graph flowchart.
/// </summary>
public class ScriptGraphViewModel : ObservableObject
{
    /// <summary>
    /// Switch nesting limit for BuildFlow. The root list is depth 1 and each switch lane adds one,
    /// so a switch sitting in a frame of depth 100 (100 + 1 &gt; 100) still gets its case nodes,
    /// but their lanes stay empty.
    /// </summary>
    private const int MaxNestingDepth = 100;

    /// <summary>
    /// Last height pushed to the layout engine as ViewportHeight; it stays zero until the view
    /// reports a measured canvas.
    /// </summary>
    private double _canvasHeight;

    /// <summary>
    /// Element list of the active scope, taken straight from the model. Drag commits insert into
    /// and remove from this list in place. It is null before BuildGraph runs and whenever the root
    /// list is null.
    /// </summary>
    private IList<ScriptingElementBase> _lastElements = null;
    /// <summary>
    /// One engine instance serves the full rebuild, the snap-back and both preview paths, so they
    /// share gaps, default node sizes and the viewport height.
    /// </summary>
    private readonly ScriptAutoLayoutEngine _layoutEngine = new();

    // Rebuilds the current scope once the canvas gets its first non-zero height.
    public double CanvasHeight
    {
        get => _canvasHeight;
        set
        {
            // Changes smaller than 0.001 are ignored, so layout passes that report the same height
            // raise no notification and trigger no rebuild.
            if (Math.Abs(_canvasHeight - value) > 0.001)
            {
                // A height of at most 0.001 counts as unmeasured, so the rebuild runs once, on the
                // move from unmeasured to measured. Going from 0 to 600 rebuilds; going from 600
                // to 650 only updates the engine viewport.
                bool firstMeasure = _canvasHeight <= 0.001;
                _canvasHeight = value;
                _layoutEngine.ViewportHeight = value;
                OnPropertyChanged();
                // The null-conditional count yields no value for a null list, so the comparison is
                // false and an unbuilt or empty scope is never rebuilt here.
                if (firstMeasure && value > 0 && _lastElements?.Count > 0)
                {
                    RebuildCurrentScope();
                }
            }
        }
    }

    // Tracks whether any node is currently being dragged
    private bool _isAnyNodeDragging = false;
    public bool IsAnyNodeDragging
    {
        get => _isAnyNodeDragging;
        set => SetProperty(ref _isAnyNodeDragging, value);
    }
    /// <summary>
    /// Fixed at construction; it disables delete, duplicate, rename and grouping, and clears the
    /// group mode flags.
    /// </summary>
    public bool IsReadOnly { get; }
    // True while a drop is committing graph mutations; suppresses the per-node size reflow.
    private bool _isGraphBusy = false;
    /// <summary>
    /// Also one of the conditions in IsReflowSuspended, so node size changes made while it is true
    /// do not re-run the layout.
    /// </summary>
    public bool IsGraphBusy
    {
        get => _isGraphBusy;
        set => SetProperty(ref _isGraphBusy, value);
    }
    // One queued drag-drop commit at a time; a second waits instead of overlapping.
    private readonly SemaphoreSlim _dragCommitGate = new(1, 1);
    /// <summary>
    /// Non-null between BeginDrag and EndDrag. While set, size-driven reflow is suspended and
    /// RefreshConnectionVisibility hides every wire that does not touch this node.
    /// </summary>
    private ScriptNodeBaseViewModel _draggedNode = null;
    public ScriptNodeBaseViewModel DraggedNode
    {
        get => _draggedNode;
        private set
        {
            SetProperty(ref _draggedNode, value);
        }
    }

    /// <summary>
    /// Turned on by the first UpdateDragPreview after BeginDrag. EndDrag reads it to decide whether
    /// the other nodes moved and must snap back to the computed layout.
    /// </summary>
    private bool _isPreviewReordering = false;
    public bool IsPreviewReordering
    {
        get => _isPreviewReordering;
        private set
        {
            SetProperty(ref _isPreviewReordering, value);
        }
    }

    /// <summary>
    /// The single node currently showing IsDropHighlighted; SetDragHighlight clears the old one
    /// before flagging a new one, so at most one is lit.
    /// </summary>
    private ScriptNodeBaseViewModel _dragHighlightedNode = null;
    // Holds the dragged node alive across EndDrag() so the async commit can still resolve it when EndDrag ran first.
    private ScriptNodeBaseViewModel _lastDraggedNode = null;
    /// <summary>
    /// Snapshot of every node's location taken at BeginDrag. Each preview frame starts from the
    /// committed placement instead of stacking on the previous preview.
    /// </summary>
    private Dictionary<ScriptNodeBaseViewModel, Point> _dragStartPositions = null;
    /// <summary>
    /// Ghost node and its model element for command, switch or group palette drags. The element is
    /// a new object placed in no model list, and a non-null ghost also suspends reflow.
    /// </summary>
    private ScriptNodeBaseViewModel _paletteGhostNode = null;
    private ScriptingElementBase _paletteGhostElement = null;
    /// <summary>
    /// Case palette preview state: the hovered switch and its end node, the ghost case, the extra
    /// connectors added to both real nodes, and the default case pushed down to make room.
    /// </summary>
    private SwitchNodeViewModel _casePreviewSwitch = null;
    private SwitchEndNodeViewModel _casePreviewSwitchEnd = null;
    private SwitchCaseNodeViewModel _casePreviewGhostCase = null;
    private ScriptConnectorViewModel _casePreviewExtraOutput = null;
    private ScriptConnectorViewModel _casePreviewExtraInput = null;
    private SwitchCaseNodeViewModel _casePreviewDefaultCaseNode = null;
    /// <summary>
    /// Location the default case had before the ghost arrived; every refresh places the ghost in
    /// this slot, so repeated frames do not push the default case further down.
    /// </summary>
    private Point? _casePreviewDefaultCaseOriginalLocation = null;
    /// <summary>
    /// While true, the add commands report that they cannot execute; the IsAddingElement setter
    /// requeries them.
    /// </summary>
    private bool _isAddingElement = false;
    /// <summary>
    /// NavigateToNode does nothing while this is false.
    /// </summary>
    private bool _autoNavigation = true;
    public bool AutoNavigation
    {
        get => _autoNavigation;
        set => SetProperty(ref _autoNavigation, value);
    }
    /// <summary>
    /// Rendered command, switch and group nodes keyed by their model element. AddNode fills it,
    /// UnregisterNode removes entries, and every rebuild empties it.
    /// </summary>
    private readonly Dictionary<ScriptingElementBase, ScriptNodeBaseViewModel> _nodeByElement =
        new Dictionary<ScriptingElementBase, ScriptNodeBaseViewModel>();
    /// <summary>
    /// Rendered case nodes keyed by case model; used to find lane start and end connectors and the
    /// lane to highlight.
    /// </summary>
    private readonly Dictionary<ScriptingSwitchCase, SwitchCaseNodeViewModel> _nodeBySwitchCase =
        new Dictionary<ScriptingSwitchCase, SwitchCaseNodeViewModel>();
    /// <summary>
    /// Switch end nodes keyed by their owning switch. EndConnectorOf uses this so that a whole
    /// switch block exits through its end node's output.
    /// </summary>
    private readonly Dictionary<ScriptingSwitch, SwitchEndNodeViewModel> _switchEndBySwitch =
        new Dictionary<ScriptingSwitch, SwitchEndNodeViewModel>();
    /// <summary>
    /// Wires that exist only for the current preview; ClearPreviewConnections removes exactly these
    /// from Connections and keeps the real wires.
    /// </summary>
    private readonly List<ScriptConnectionViewModel> _previewConnections = [];
    /// <summary>
    /// Extra case and end nodes of a ghost switch, with the wires between them; RemoveGhostNode
    /// removes them together with the ghost switch.
    /// </summary>
    private readonly List<ScriptNodeBaseViewModel> _paletteGhostBlockNodes = [];
    private readonly List<ScriptConnectionViewModel> _paletteGhostBlockConnections = [];
    /// <summary>
    /// Entered groups, innermost on top; an empty stack means the root list is shown.
    /// </summary>
    private readonly Stack<ScriptingGroup> _scopeStack = new();

    /// <summary>
    /// Every rendered node, ghosts included, in the order they were added. The hit tests return the
    /// first match in this order.
    /// </summary>
    public ObservableCollection<ScriptNodeBaseViewModel> Nodes { get; } = [];

    public ObservableCollection<ScriptConnectionViewModel> Connections { get; } = [];

    /// <summary>
    /// Ordered selection, kept in step with each node's IsSelected by OnNodePropertyChanged and by
    /// the SelectedNode setter.
    /// </summary>
    public ObservableCollection<ScriptNodeBaseViewModel> SelectedNodes { get; } = [];

    public ScriptGraphViewModel(bool isReadOnly = false)
    {
        IsReadOnly = isReadOnly;
    }

    /// <summary>
    /// The group scope currently shown, or <c>null</c> at the root.
    /// </summary>
    public ScriptingGroup ActiveScope => _scopeStack.Count > 0 ? _scopeStack.Peek() : null;

    /// <summary>
    /// Enumerates the current scope chain from the root group down to the current scope.
    /// </summary>
    public IReadOnlyList<ScriptingGroup> GetScopeBreadcrumb()
    {
        // A stack enumerates from the top, so Reverse gives root-most first. After pushing A and
        // then B, the stack yields B, A and the breadcrumb reads A, B.
        return [.. _scopeStack.Reverse()];
    }

    /// <summary>
    /// Raised after the active scope changes; the canvas handles view reposition and re-layout so the ViewModel stays View-free.
    /// </summary>
    public event EventHandler ScopeChanged;

    /// <summary>
    /// A group with a blank UserRepresentation shows its Representation instead; at the root the
    /// text is empty.
    /// </summary>
    public string ScopeBreadcrumbText =>
        string.Join(" > ", GetScopeBreadcrumb().Select(g => string.IsNullOrWhiteSpace(g.UserRepresentation) ? g.Representation : g.UserRepresentation));

    /// <summary>
    /// The CanExecute lambda reads ActiveScope, which RelayCommand does not observe, so
    /// OnScopeChanged calls NotifyCanExecuteChanged after every scope move.
    /// </summary>
    public ICommand ZoomOutOfScopeCommand =>
        _zoomOutOfScopeCommand ??= new RelayCommand(ZoomOutOfScope, () => ActiveScope != null);

    private RelayCommand _zoomOutOfScopeCommand;

    /// <summary>
    /// This command has no CanExecute; a null parameter reaches ZoomIntoGroup and is ignored there.
    /// </summary>
    public ICommand ZoomIntoGroupCommand =>
        _zoomIntoGroupCommand ??= new RelayCommand<GroupNodeViewModel>(ZoomIntoGroup);

    private RelayCommand<GroupNodeViewModel> _zoomIntoGroupCommand;

    /// <summary>
    /// Scopes into the children of the given group node.
    /// </summary>
    public void ZoomIntoGroup(GroupNodeViewModel node)
    {
        if (node == null)
        {
            return;
        }
        // The group model is pushed, not the node. The rebuild then replaces all nodes, so the
        // node passed in is no longer in Nodes afterwards.
        _scopeStack.Push(node.Group);
        RebuildCurrentScope();
        OnScopeChanged();
    }

    /// <summary>
    /// Zooms out one level, restoring the enclosing scope.
    /// </summary>
    public void ZoomOutOfScope()
    {
        if (_scopeStack.Count == 0)
        {
            return;
        }
        // At the root this returns early, before the rebuild, so no ScopeChanged is raised.
        _scopeStack.Pop();
        RebuildCurrentScope();
        OnScopeChanged();
    }

    // Clears the scope stack so the root scope shows without a wasted relayout.
    public void ZoomToRoot()
    {
        if (_scopeStack.Count == 0)
        {
            return;
        }
        // Clearing the stack in one step costs one rebuild and one ScopeChanged, where repeated
        // ZoomOutOfScope calls would rebuild once per level.
        _scopeStack.Clear();
        RebuildCurrentScope();
        OnScopeChanged();
    }

    /// <summary>
    /// Returns the enclosing <see cref="ScriptingGroup"/> chain (outermost first), so search navigation can zoom on a target inside a group.
    /// </summary>
    public IReadOnlyList<ScriptingGroup> FindGroupAncestorChain(ScriptingElementBase element)
    {
        // The search starts from the root list, not from the active scope, so the chain is
        // absolute. It is empty when the element sits at root level, is not found, or BuildGraph
        // has not run.
        List<ScriptingGroup> chain = [];
        if (_rootElements != null)
        {
            FindGroupChain(_rootElements, element, chain);
        }
        return chain;
    }

    /// <summary>
    /// Depth-first search over an explicit stack of enumerators. Group frames add their group to
    /// chain and remove it when they run out, so when the target is found, chain holds exactly its
    /// enclosing groups. Switch case frames carry null and leave chain alone. For root [G1[S[case:
    /// G2[X]]]], finding X yields G1, G2.
    /// </summary>
    private static bool FindGroupChain(IEnumerable<ScriptingElementBase> elements, ScriptingElementBase target, List<ScriptingGroup> chain)
    {
        Stack<(IEnumerator<ScriptingElementBase> En, ScriptingGroup Pushed)> stack = new();
        stack.Push((elements.GetEnumerator(), null));
        while (stack.Count > 0)
        {
            (IEnumerator<ScriptingElementBase> en, ScriptingGroup pushed) = stack.Peek();
            // An exhausted enumerator closes its frame, and a group frame also drops its group
            // from the chain.
            if (!en.MoveNext())
            {
                stack.Pop();
                if (pushed != null)
                {
                    // Frames close in LIFO order, so the last chain entry always belongs to the
                    // frame being closed.
                    chain.RemoveAt(chain.Count - 1);
                }
                continue;
            }
            ScriptingElementBase element = en.Current;
            if (ReferenceEquals(element, target))
            {
                return true;
            }
            switch (element)
            {
                case ScriptingGroup g:
                    // Added before the group's children are visited, so a target inside the group
                    // sees the group in chain.
                    chain.Add(g);
                    // Explicit frame stack so deeply nested groups cannot overflow the thread stack.
                    stack.Push((g.Elements.GetEnumerator(), g));
                    break;
                case ScriptingSwitch sw:
                    // Every case list is pushed at once and searched in reverse case order. That
                    // changes the search order but not the result, because case frames never touch
                    // chain.
                    foreach (ScriptingSwitchCase c in sw.AllCases)
                    {
                        stack.Push((c.CaseElements.GetEnumerator(), null));
                    }
                    break;
            }
        }
        return false;
    }

    // Zooms out to the common ancestor scope and then into the group chain that owns the element.
    public void ReconcileScopeForElement(ScriptingElementBase element)
    {
        if (element == null)
        {
            return;
        }
        IReadOnlyList<ScriptingGroup> target = FindGroupAncestorChain(element);
        IReadOnlyList<ScriptingGroup> current = GetScopeBreadcrumb();
        // Length of the shared prefix of the current and target chains, compared by reference.
        // Current [A, B, C] and target [A, D] give 1: zoom out twice, then into D.
        int common = 0;
        while (common < current.Count && common < target.Count && ReferenceEquals(current[common], target[common]))
        {
            common++;
        }
        // Each ZoomOutOfScope rebuilds and raises ScopeChanged, so leaving n levels costs n
        // rebuilds.
        for (int i = current.Count; i > common; i--)
        {
            ZoomOutOfScope();
        }
        for (int i = common; i < target.Count; i++)
        {
            // The next group must be present in the scope just rebuilt. If its node is missing,
            // the loop stops and the view stays at the deepest group it reached.
            if (FindNodeByElement(target[i]) is not GroupNodeViewModel gn)
            {
                break;
            }
            ZoomIntoGroup(gn);
        }
    }

    private void OnScopeChanged()
    {
        // Notifies the properties derived from the scope stack, requeries the zoom-out command,
        // and then lets the view react through ScopeChanged.
        OnPropertyChanged(nameof(ActiveScope));
        OnPropertyChanged(nameof(ScopeBreadcrumbText));
        _zoomOutOfScopeCommand?.NotifyCanExecuteChanged();
        ScopeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Makes the given node the currently dragged one
    /// </summary>
    /// <param name="node">The node being dragged.</param>
    public void BeginDrag(ScriptNodeBaseViewModel node)
    {
        if (node == null)
        {
            return;
        }

        DraggedNode = node;
        _lastDraggedNode = node;
        // Reset so the first UpdateDragPreview marks the start of a preview, and so the old seam
        // wires stay visible until then.
        IsPreviewReordering = false;
        // Capture the committed placement so each preview frame starts from it.
        _dragStartPositions = Nodes.ToDictionary(n => n, n => n.Location);
        // Drops leftover preview wires; visibility then shows only the dragged node's wires,
        // including its old entry and exit wires because no preview runs yet.
        ClearPreviewConnections();
        RefreshConnectionVisibility();
    }

    /// <summary>
    /// Computes the drop preview for the dragged node and renders it.
    /// </summary>
    /// <param name="mouseX">The mouse X.</param>
    /// <param name="mouseY">The mouse Y.</param>
    public void UpdateDragPreview(double mouseX, double mouseY)
    {
        // Without an active drag or a built scope there is nothing to preview.
        if (DraggedNode == null || _lastElements == null)
        {
            return;
        }

        // Set before RefreshConnectionVisibility runs, so the dragged element's old entry and exit
        // wires are hidden in favour of the preview wires.
        IsPreviewReordering = true;
        // Every other node returns to its snapshot position; the dragged node keeps the location
        // the view gave it under the cursor.
        RestoreDragStartPositions();

        // Case and switch end nodes map to no element, so dragging them only filters wires and
        // shows no reorder preview.
        ScriptingElementBase draggedElement = NodeToElement(DraggedNode);
        if (draggedElement == null)
        {
            RefreshConnectionVisibility();
            ClearDragHighlight();
            return;
        }

        SpecialDropTarget specialTarget = ResolveSpecialDropTarget(DraggedNode, draggedElement, mouseX, mouseY);

        // A group drop appends to the group's own list, which this scope does not render, so only
        // the highlight is shown and no preview layout is computed.
        if (specialTarget.GroupHit != null)
        {
            ClearPreviewConnections();
            RefreshConnectionVisibility();
            SetDragHighlight(specialTarget.GroupHit);
            return;
        }

        // A switch (including an already-nested one) hovered over a case it belongs to would pull its own subtree inside itself.
        if (IsRejectedCaseHit(specialTarget, draggedElement))
        {
            ClearPreviewConnections();
            RefreshConnectionVisibility();
            ClearDragHighlight();
            return;
        }

        // Case, switch and switch-end targets get a hand-built order; otherwise
        // DragToReorderEngine derives the order from node positions and the mouse.
        var result = specialTarget.Any
            ? BuildSpecialTargetResult(draggedElement, specialTarget)
            : DragToReorderEngine.Compute(BuildEngineContext(draggedElement, mouseX, mouseY));

        UpdatePreviewConnections(result, draggedElement);
        RefreshConnectionVisibility();
        SetDragHighlight(ResolveLaneHighlightTarget(result, draggedElement));

        // Measured sizes are harvested before the preview layout so real node sizes shape it; the
        // dragged node is excluded from ApplyLayout so it stays under the cursor.
        var sizeHints = HarvestSizeHints();
        LayoutResult previewLayout = _layoutEngine.ComputeLayout(result.TopLevelOrder.ToList(), sizeHints, result.LaneOrders);
        ApplyLayout(previewLayout, DraggedNode);
    }

    // Case bodies are hard move boundaries: only the target case itself may host the dragged node.
    private static bool IsRejectedCaseHit(SpecialDropTarget hit, ScriptingElementBase draggedElement)
    {
        // Only switches are rejected here. Dragging switch S over its own default case, or over a
        // case of a switch nested in S's lanes, is refused; a command or group over any case
        // passes.
        return hit.CaseHit != null && draggedElement is ScriptingSwitch sw && IsDescendantCase(hit.CaseHit.Case, sw);
    }

    private void SetDragHighlight(ScriptNodeBaseViewModel target)
    {
        // Returns early for the current target, so repeated preview frames over the same node do
        // not toggle its flag.
        if (ReferenceEquals(target, _dragHighlightedNode))
        {
            return;
        }
        if (_dragHighlightedNode != null)
        {
            _dragHighlightedNode.IsDropHighlighted = false;
        }
        _dragHighlightedNode = target;
        if (_dragHighlightedNode != null)
        {
            _dragHighlightedNode.IsDropHighlighted = true;
        }
    }

    private void ClearDragHighlight() => SetDragHighlight(null);

    // Highlights the case the drop lands in, if any.
    private ScriptNodeBaseViewModel ResolveLaneHighlightTarget(
        DragReorderResult<ScriptingElementBase, ScriptingSwitchCase> result,
        ScriptingElementBase draggedElement)
    {
        // Top-level positions carry a null lane, so they highlight nothing.
        ScriptingSwitchCase caseObj = FindDraggedPosition(result, draggedElement).Lane;
        return caseObj != null && _nodeBySwitchCase.TryGetValue(caseObj, out SwitchCaseNodeViewModel caseNode) ? caseNode : null;
    }

    // Builds the preview result for a drop on a case (start of that case), a switch (before it) or a switch end (after the switch).
    private DragReorderResult<ScriptingElementBase, ScriptingSwitchCase> BuildSpecialTargetResult(ScriptingElementBase draggedElement, SpecialDropTarget hit)
    {
        // A case hit inserts at index 0 of that case. Switch and switch-end hits insert into the
        // list that holds the target switch: before it for a switch, after it for a switch end.
        List<ScriptingElementBase> hostList;
        ScriptingSwitchCase hostCase;
        int insertIndex;
        if (hit.CaseHit != null)
        {
            hostCase = hit.CaseHit.Case;
            hostList = WithoutDragged(hostCase.CaseElements, draggedElement);
            insertIndex = 0;
        }
        else
        {
            // ResolveSpecialDropTarget sets a switch hit only when no switch-end hit exists, and
            // callers handle group hits before this, so exactly one of the two is non-null here.
            ScriptingSwitch targetSwitch = hit.SwitchEndHit?.SwitchEnd.OwnerSwitch ?? hit.SwitchHit.Switch;
            // List is null when the switch is not found; the code below then falls back to the
            // active top-level list.
            IList<ScriptingElementBase> containingList = FindElementInAnyList(targetSwitch).List;
            // Null for the top-level list, so the insert lands in the top-level order instead of a
            // lane.
            hostCase = FindOwningCase(containingList);
            hostList = WithoutDragged(containingList ?? _lastElements, draggedElement);
            int switchIndex = IndexOfElement(hostList, targetSwitch);
            // With host list [A, S, B] after removing the dragged X, S is at index 1. A switch-end
            // hit gives [A, S, X, B]; a switch hit gives [A, X, S, B].
            insertIndex = hit.SwitchEndHit != null ? switchIndex + 1 : switchIndex;
        }

        // When the host is a case, the top-level order just loses the dragged element, which may
        // have started at top level.
        List<ScriptingElementBase> topLevel = hostCase == null
            ? Insert(hostList, draggedElement, insertIndex)
            : WithoutDragged(_lastElements, draggedElement);
        Dictionary<ScriptingSwitchCase, IReadOnlyList<ScriptingElementBase>> laneOrders = new();
        // Every rendered case gets an order without the dragged element, and the host case also
        // gets the insert. An element leaving a lane therefore shows the lane without it. The
        // first node seen for a case wins.
        foreach (SwitchCaseNodeViewModel caseNode in Nodes.OfType<SwitchCaseNodeViewModel>())
        {
            ScriptingSwitchCase caseObj = caseNode.Case;
            if (!laneOrders.ContainsKey(caseObj))
            {
                laneOrders[caseObj] = ReferenceEquals(caseObj, hostCase)
                    ? Insert(hostList, draggedElement, insertIndex)
                    : WithoutDragged(caseObj.CaseElements, draggedElement);
            }
        }
        return new DragReorderResult<ScriptingElementBase, ScriptingSwitchCase>(topLevel, laneOrders);
    }

    // The rendered case whose element list is the given list, or null for the active top-level list.
    private ScriptingSwitchCase FindOwningCase(IList<ScriptingElementBase> list)
    {
        // Lists that no rendered case node owns also come back null and are treated like the
        // top-level list.
        if (list == null || ReferenceEquals(list, _lastElements))
        {
            return null;
        }
        foreach (SwitchCaseNodeViewModel caseNode in Nodes.OfType<SwitchCaseNodeViewModel>())
        {
            if (ReferenceEquals(caseNode.Case.CaseElements, list))
            {
                return caseNode.Case;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a new list; the model list passed in is not modified.
    /// </summary>
    private static List<ScriptingElementBase> WithoutDragged(IEnumerable<ScriptingElementBase> source, ScriptingElementBase draggedElement)
    {
        return source.Where(e => !ReferenceEquals(e, draggedElement)).ToList();
    }

    private static List<ScriptingElementBase> Insert(List<ScriptingElementBase> list, ScriptingElementBase element, int index)
    {
        List<ScriptingElementBase> copy = new List<ScriptingElementBase>(list);
        // Clamping turns a not-found index of -1 into 0 and turns an index past the end into an
        // append.
        copy.Insert(Math.Clamp(index, 0, copy.Count), element);
        return copy;
    }

    /// <summary>
    /// Ends the current drag, removes the preview and snaps back to the computed layout if a preview was shown.
    /// </summary>
    public void EndDrag()
    {
        // A second call, or a call with no drag and no preview, returns here without touching the
        // layout.
        if (DraggedNode == null && !IsPreviewReordering)
        {
            return;
        }
        // Read before the flag is reset below. Without a preview the other nodes never moved, so
        // no snap-back is needed.
        bool wasPreviewing = IsPreviewReordering;
        DraggedNode = null;
        IsPreviewReordering = false;
        _dragStartPositions = null;
        ClearPreviewConnections();
        RefreshConnectionVisibility();
        ClearDragHighlight();
        if (wasPreviewing)
        {
            SnapToComputedLayout();
        }
    }

    // Creates the ghost node shown while a palette item is dragged over the canvas.
    private void CreatePaletteGhost(ScriptPaletteNodeType nodeType)
    {
        // Switch cases and unknown types get no ghost; case previews go through
        // UpdateCasePalettePreview instead.
        ScriptNodeBaseViewModel ghost = nodeType switch
        {
            ScriptPaletteNodeType.Command => new CommandNodeViewModel(new ScriptingCommand()),
            ScriptPaletteNodeType.Switch => new SwitchNodeViewModel(new ScriptingSwitch()),
            ScriptPaletteNodeType.Group => new GroupNodeViewModel(new ScriptingGroup()),
            _ => null,
        };
        if (ghost == null)
        {
            return;
        }
        ghost.IsGhost = true;
        _paletteGhostNode = ghost;
        // The ghost's element belongs to no model list, so it appears in preview orders only where
        // the engine or BuildSpecialTargetResult inserts it.
        _paletteGhostElement = NodeToElement(ghost);
        // AddNode registers the ghost in _nodeByElement, so StartConnectorOf and EndConnectorOf
        // can find its connectors for the preview wires.
        AddNode(ghost);
        if (ghost is SwitchNodeViewModel switchGhost)
        {
            CreateGhostSwitchBlock(switchGhost);
        }
    }

    // A ghost switch gets its default case and switch end so the preview shows the whole block.
    private void CreateGhostSwitchBlock(SwitchNodeViewModel switchGhost)
    {
        // The ghost case wraps the new switch's DefaultCase and is flagged as default. The end
        // node is built with one input for the single lane wired below.
        SwitchCaseNodeViewModel ghostCase = new(switchGhost.Switch.DefaultCase, switchGhost.Switch, true) { IsGhost = true };
        // Registering the ghost end under the ghost switch makes EndConnectorOf return the end's
        // output, so the preview wire leaves from the bottom of the block.
        SwitchEndNodeViewModel ghostEnd = new(new ScriptingSwitchEnd(switchGhost.Switch), 1) { IsGhost = true };
        AddNode(ghostCase);
        AddNode(ghostEnd);
        _paletteGhostBlockNodes.Add(ghostCase);
        _paletteGhostBlockNodes.Add(ghostEnd);
        // Relies on the new switch node exposing an output at index 0 for its default case.
        ScriptConnectionViewModel toCase = new(switchGhost.Outputs[0], ghostCase.Input);
        ScriptConnectionViewModel toEnd = new(ghostCase.Output, ghostEnd.Inputs[0]);
        Connections.Add(toCase);
        Connections.Add(toEnd);
        _paletteGhostBlockConnections.Add(toCase);
        _paletteGhostBlockConnections.Add(toEnd);
    }

    private void RemoveGhostNode()
    {
        if (_paletteGhostNode == null)
        {
            return;
        }
        // Wires go first, then the block nodes, then the ghost itself. UnregisterNode also drops
        // their dictionary entries, so later lookups no longer find them.
        foreach (ScriptConnectionViewModel connection in _paletteGhostBlockConnections)
        {
            Connections.Remove(connection);
        }
        _paletteGhostBlockConnections.Clear();
        foreach (ScriptNodeBaseViewModel node in _paletteGhostBlockNodes)
        {
            UnregisterNode(node);
        }
        _paletteGhostBlockNodes.Clear();
        UnregisterNode(_paletteGhostNode);
        _paletteGhostNode = null;
        _paletteGhostElement = null;
    }

    private void UnregisterNode(ScriptNodeBaseViewModel node)
    {
        // Unsubscribing keeps removed nodes from triggering reflow or selection updates.
        node.PropertyChanged -= OnNodePropertyChanged;
        node.RenameCommitted -= OnNodeRenameCommitted;
        // Command, switch and group nodes are keyed by element; case and end nodes fall through to
        // their own dictionaries.
        ScriptingElementBase element = NodeToElement(node);
        if (element != null)
        {
            _nodeByElement.Remove(element);
        }
        else if (node is SwitchCaseNodeViewModel caseNode)
        {
            _nodeBySwitchCase.Remove(caseNode.Case);
        }
        else if (node is SwitchEndNodeViewModel endNode)
        {
            _switchEndBySwitch.Remove(endNode.SwitchEnd.OwnerSwitch);
        }
        Nodes.Remove(node);
    }

    /// <summary>
    /// Shows where a palette item would land while it is dragged over the canvas.
    /// </summary>
    public void UpdatePalettePreview(ScriptPaletteNodeType nodeType, double canvasX, double canvasY)
    {
        // Case items never use the reorder ghost, so switching item type in mid-drag tears down
        // the other kind of preview.
        if (nodeType == ScriptPaletteNodeType.SwitchCase)
        {
            EndReorderGhostPreview();
            UpdateCasePalettePreview(canvasX, canvasY);
            return;
        }

        EndCasePalettePreview();
        // The ghost is created on the first frame and reused on later ones; the second check
        // catches types that produce no ghost.
        if (_paletteGhostNode == null)
        {
            CreatePaletteGhost(nodeType);
        }
        if (_paletteGhostNode == null)
        {
            return;
        }

        SpecialDropTarget specialTarget = ResolveSpecialDropTarget(_paletteGhostNode, _paletteGhostElement, canvasX, canvasY);
        // Over a group the ghost is removed, the other nodes snap back, and only the group is
        // highlighted. The next frame away from the group creates the ghost again.
        if (specialTarget.GroupHit != null)
        {
            RemoveGhostNode();
            ClearPreviewConnections();
            SnapToComputedLayout();
            SetDragHighlight(specialTarget.GroupHit);
            return;
        }
        if (IsRejectedCaseHit(specialTarget, _paletteGhostElement))
        {
            RemoveGhostNode();
            ClearPreviewConnections();
            SnapToComputedLayout();
            ClearDragHighlight();
            return;
        }

        // Same path as the node drag preview, but without excluding a node from ApplyLayout, so
        // the ghost moves to the slot the new element would take.
        var result = specialTarget.Any
            ? BuildSpecialTargetResult(_paletteGhostElement, specialTarget)
            : DragToReorderEngine.Compute(BuildEngineContext(_paletteGhostElement, canvasX, canvasY));
        UpdatePreviewConnections(result, _paletteGhostElement);
        SetDragHighlight(ResolveLaneHighlightTarget(result, _paletteGhostElement));

        var sizeHints = HarvestSizeHints();
        LayoutResult previewLayout = _layoutEngine.ComputeLayout(result.TopLevelOrder.ToList(), sizeHints, result.LaneOrders);
        ApplyLayout(previewLayout, null);
    }

    /// <summary>
    /// Removes every palette preview (ghost node, ghost case and highlight).
    /// </summary>
    public void EndPalettePreview()
    {
        // Each teardown step returns early when its preview is absent, so this can be called with
        // nothing shown.
        ClearDragHighlight();
        EndReorderGhostPreview();
        EndCasePalettePreview();
    }

    private void EndReorderGhostPreview()
    {
        if (_paletteGhostNode == null)
        {
            return;
        }
        ClearPreviewConnections();
        RemoveGhostNode();
        SnapToComputedLayout();
    }

    // Shows a ghost case on the hovered switch, placed above its default case.
    private void UpdateCasePalettePreview(double canvasX, double canvasY)
    {
        // Leaving the hovered switch, or moving to another one, removes the old ghost case before
        // anything else happens.
        SwitchNodeViewModel targetSwitch = HitTestSwitchNode(canvasX, canvasY);
        if (targetSwitch == null || !ReferenceEquals(targetSwitch, _casePreviewSwitch))
        {
            EndCasePalettePreview();
        }
        if (targetSwitch == null)
        {
            return;
        }

        // The ghost case is built once per hovered switch; later frames only reposition it.
        if (_casePreviewGhostCase == null)
        {
            // The ghost case's outgoing wire needs a new input on the switch end, so a switch
            // without a registered end gets no preview.
            if (!_switchEndBySwitch.TryGetValue(targetSwitch.Switch, out SwitchEndNodeViewModel switchEnd))
            {
                return;
            }
            // A fresh case model that is not added to the switch, filled with the resource texts
            // for a new case.
            ScriptingSwitchCase ghostCaseModel = new ScriptingSwitchCase
            {
                CaseSign = Resources.ScriptingModule_ScriptDefinitionEditorViewModel_NewSwitchCase_Sign,
                CaseValue = Resources.ScriptingModule_ScriptDefinitionEditorViewModel_NewSwitchCase_Value
            };
            _casePreviewSwitch = targetSwitch;
            _casePreviewSwitchEnd = switchEnd;
            _casePreviewExtraOutput = new ScriptConnectorViewModel { IsInput = false };
            _casePreviewExtraInput = new ScriptConnectorViewModel { IsInput = true };
            // The extra connectors are appended to the real switch and end nodes;
            // EndCasePalettePreview removes them again.
            targetSwitch.Outputs.Add(_casePreviewExtraOutput);
            switchEnd.Inputs.Add(_casePreviewExtraInput);
            _casePreviewGhostCase = new SwitchCaseNodeViewModel(ghostCaseModel, targetSwitch.Switch, false) { IsGhost = true };
            AddNode(_casePreviewGhostCase);
            Connections.Add(new ScriptConnectionViewModel(_casePreviewExtraOutput, _casePreviewGhostCase.Input));
            Connections.Add(new ScriptConnectionViewModel(_casePreviewGhostCase.Output, _casePreviewExtraInput));
            // The default case of this switch is found so it can be moved down below the ghost.
            _casePreviewDefaultCaseNode = Nodes.OfType<SwitchCaseNodeViewModel>()
                .FirstOrDefault(c => ReferenceEquals(c.ParentSwitch, targetSwitch.Switch) && c.IsDefaultCase);
            _casePreviewDefaultCaseOriginalLocation = _casePreviewDefaultCaseNode?.Location;
        }
        PositionCasePreview();
    }

    private void PositionCasePreview()
    {
        // Regular cases of the hovered switch, leaving out the ghost and the default case.
        List<SwitchCaseNodeViewModel> regularCases = Nodes.OfType<SwitchCaseNodeViewModel>()
            .Where(c => ReferenceEquals(c.ParentSwitch, _casePreviewSwitch.Switch) && !ReferenceEquals(c, _casePreviewGhostCase) && !c.IsDefaultCase)
            .ToList();

        // A size of 1 or less counts as unmeasured and is replaced by the engine's default node
        // size.
        double switchWidth = _casePreviewSwitch.Size.Width > 1 ? _casePreviewSwitch.Size.Width : _layoutEngine.NodeWidth;
        // The ghost sits one horizontal gap right of the switch. For example, a switch at X 100
        // with width 200 and gap 40 puts it at X 340.
        double ghostX = _casePreviewSwitch.Location.X + switchWidth + _layoutEngine.HorizontalGap;
        double ghostY;
        // The ghost takes the default case's original slot. Without a default case it goes below
        // the lowest regular case, and with no cases it is level with the switch.
        if (_casePreviewDefaultCaseOriginalLocation is Point defaultLocation)
        {
            ghostY = defaultLocation.Y;
        }
        else if (regularCases.Count > 0)
        {
            // Lowest means the largest Y. A case at Y 300 with height 60 and a vertical gap of 20
            // puts the ghost at Y 380.
            SwitchCaseNodeViewModel lowestCase = regularCases.OrderByDescending(c => c.Location.Y).First();
            double lowestHeight = lowestCase.Size.Height > 1 ? lowestCase.Size.Height : _layoutEngine.NodeHeight;
            ghostY = lowestCase.Location.Y + lowestHeight + _layoutEngine.VerticalGap;
        }
        else
        {
            ghostY = _casePreviewSwitch.Location.Y;
        }
        _casePreviewGhostCase.Location = new Point(ghostX, ghostY);

        // The default case moves to the ghost's Y plus the ghost height plus the gap, keeping its
        // X. It is computed from the saved location, so repeated frames land on the same spot.
        if (_casePreviewDefaultCaseNode != null && _casePreviewDefaultCaseOriginalLocation is Point originalDefault)
        {
            double ghostHeight = _casePreviewGhostCase.Size.Height > 1 ? _casePreviewGhostCase.Size.Height : _layoutEngine.NodeHeight;
            _casePreviewDefaultCaseNode.Location = new Point(originalDefault.X, ghostY + ghostHeight + _layoutEngine.VerticalGap);
        }
    }

    private void EndCasePalettePreview()
    {
        if (_casePreviewGhostCase == null)
        {
            return;
        }
        // ToList copies the matching wires first, because Connections cannot change while it is
        // being enumerated.
        foreach (ScriptConnectionViewModel connection in Connections
            .Where(c => ReferenceEquals(c.Source, _casePreviewGhostCase.Output) || ReferenceEquals(c.Target, _casePreviewGhostCase.Input))
            .ToList())
        {
            Connections.Remove(connection);
        }
        UnregisterNode(_casePreviewGhostCase);
        // Removes the extra connectors from the real switch and end nodes, so their connector
        // lists match the model again.
        _casePreviewSwitch.Outputs.Remove(_casePreviewExtraOutput);
        _casePreviewSwitchEnd.Inputs.Remove(_casePreviewExtraInput);
        _casePreviewSwitch = null;
        _casePreviewSwitchEnd = null;
        _casePreviewGhostCase = null;
        _casePreviewExtraOutput = null;
        _casePreviewExtraInput = null;
        _casePreviewDefaultCaseNode = null;
        _casePreviewDefaultCaseOriginalLocation = null;
        // A full relayout puts the default case back in place, since only the ghost's slot was
        // remembered, not a restore target.
        SnapToComputedLayout();
    }

    // While dragging, shows only the dragged node's own wires (minus its old seam during a preview) plus the preview wires.
    private void RefreshConnectionVisibility()
    {
        // Without a drag, every wire is visible.
        if (DraggedNode == null)
        {
            foreach (ScriptConnectionViewModel connection in Connections)
            {
                connection.IsHidden = false;
            }
            return;
        }

        // For a switch this covers the whole block (cases, their elements, nested switches and the
        // end node), so the entire block's inner wiring stays visible.
        HashSet<ScriptConnectorViewModel> draggedConnectors = new HashSet<ScriptConnectorViewModel>(ConnectorsOf(DraggedNode));
        HashSet<ScriptConnectorViewModel> seamConnectors = null;
        // The seam is the element's entry connector and its exit connector, which is the end
        // node's output for a switch. It is hidden only once a preview draws replacement wires.
        if (IsPreviewReordering)
        {
            ScriptingElementBase draggedElement = NodeToElement(DraggedNode);
            if (draggedElement != null)
            {
                seamConnectors = new HashSet<ScriptConnectorViewModel>();
                ScriptConnectorViewModel start = StartConnectorOf(draggedElement);
                if (start != null)
                {
                    seamConnectors.Add(start);
                }
                ScriptConnectorViewModel end = EndConnectorOf(draggedElement);
                if (end != null)
                {
                    seamConnectors.Add(end);
                }
            }
        }

        foreach (ScriptConnectionViewModel connection in Connections)
        {
            if (_previewConnections.Contains(connection))
            {
                connection.IsHidden = false;
                continue;
            }
            bool touchesDragged = draggedConnectors.Contains(connection.Source) || draggedConnectors.Contains(connection.Target);
            bool touchesSeam = seamConnectors != null && (seamConnectors.Contains(connection.Source) || seamConnectors.Contains(connection.Target));
            // A wire shows if it touches the dragged node and not the seam. For A → X → B while
            // dragging X with a preview, both A → X and X → B hide and the preview wires take
            // their place.
            connection.IsHidden = !touchesDragged || touchesSeam;
        }
    }

    // Draws preview wires from the predecessor into the dragged element and from it to the successor.
    private void UpdatePreviewConnections(DragReorderResult<ScriptingElementBase, ScriptingSwitchCase> result, ScriptingElementBase draggedElement)
    {
        // Old preview wires are always removed first, so a frame that finds no position leaves
        // none behind.
        ClearPreviewConnections();
        (IReadOnlyList<ScriptingElementBase> container, int index, ScriptingSwitchCase laneHost) = FindDraggedPosition(result, draggedElement);
        if (container == null)
        {
            return;
        }
        // The neighbours come from the proposed order, not the model.
        ScriptingElementBase previousElement = index > 0 ? container[index - 1] : null;
        ScriptingElementBase nextElement = index < container.Count - 1 ? container[index + 1] : null;
        // At the edge of a lane the wire attaches to the case node's output or the matching switch
        // end input. At the top-level start or end no wire is drawn. In lane [X, B], X gets case
        // output → X and X → B.
        ScriptConnectorViewModel incoming = previousElement != null
            ? EndConnectorOf(previousElement)
            : laneHost != null ? CaseLaneStartConnector(laneHost) : null;
        ScriptConnectorViewModel outgoing = nextElement != null
            ? StartConnectorOf(nextElement)
            : laneHost != null ? CaseLaneEndConnector(laneHost) : null;
        TryAddPreviewConnection(incoming, StartConnectorOf(draggedElement));
        TryAddPreviewConnection(EndConnectorOf(draggedElement), outgoing);
    }

    // Locates the element in the top-level order or in one of the case lanes.
    private static (IReadOnlyList<ScriptingElementBase> Container, int Index, ScriptingSwitchCase Lane) FindDraggedPosition(
        DragReorderResult<ScriptingElementBase, ScriptingSwitchCase> result, ScriptingElementBase element)
    {
        // Top level is checked first, then each lane in dictionary order; the first match wins.
        int index = IndexOfElement(result.TopLevelOrder, element);
        if (index >= 0)
        {
            return (result.TopLevelOrder, index, null);
        }
        foreach ((ScriptingSwitchCase caseObj, IReadOnlyList<ScriptingElementBase> ordered) in result.LaneOrders)
        {
            index = IndexOfElement(ordered, element);
            if (index >= 0)
            {
                return (ordered, index, caseObj);
            }
        }
        return (null, -1, null);
    }

    private static int IndexOfElement(IReadOnlyList<ScriptingElementBase> order, ScriptingElementBase element)
    {
        for (int i = 0; i < order.Count; i++)
        {
            if (ReferenceEquals(order[i], element))
            {
                return i;
            }
        }
        return -1;
    }

    private ScriptConnectorViewModel StartConnectorOf(ScriptingElementBase element)
    {
        // Every element, a switch included, is entered through its own node's input; null when the
        // element has no node in this scope.
        return _nodeByElement.TryGetValue(element, out ScriptNodeBaseViewModel node) ? node.Input : null;
    }

    // A switch ends at its switch end node; every other element at its own output.
    private ScriptConnectorViewModel EndConnectorOf(ScriptingElementBase element)
    {
        if (element is ScriptingSwitch sw)
        {
            return _switchEndBySwitch.TryGetValue(sw, out SwitchEndNodeViewModel switchEnd) ? switchEnd.Output : null;
        }
        return _nodeByElement.TryGetValue(element, out ScriptNodeBaseViewModel node) ? node.Output : null;
    }

    private ScriptConnectorViewModel CaseLaneStartConnector(ScriptingSwitchCase caseObj)
    {
        return _nodeBySwitchCase.TryGetValue(caseObj, out SwitchCaseNodeViewModel caseNode) ? caseNode.Output : null;
    }

    // The switch end input that belongs to the given case.
    private ScriptConnectorViewModel CaseLaneEndConnector(ScriptingSwitchCase caseObj)
    {
        if (!_nodeBySwitchCase.TryGetValue(caseObj, out SwitchCaseNodeViewModel caseNode))
        {
            return null;
        }
        if (!_switchEndBySwitch.TryGetValue(caseNode.ParentSwitch, out SwitchEndNodeViewModel switchEnd))
        {
            return null;
        }
        // Position in AllCases equals the switch end input index, because PushNextLane and
        // FinishLane wire the case at CaseIndex to Inputs[CaseIndex]. The second case therefore
        // maps to Inputs[1].
        int caseIndex = 0;
        foreach (ScriptingSwitchCase c in caseNode.ParentSwitch.AllCases)
        {
            if (ReferenceEquals(c, caseObj))
            {
                return switchEnd.Inputs[caseIndex];
            }
            caseIndex++;
        }
        return null;
    }

    private void TryAddPreviewConnection(ScriptConnectorViewModel source, ScriptConnectorViewModel target)
    {
        // A missing connector, for example for an element not rendered in this scope, simply means
        // no preview wire.
        if (source == null || target == null)
        {
            return;
        }
        ScriptConnectionViewModel connection = new ScriptConnectionViewModel(source, target);
        Connections.Add(connection);
        _previewConnections.Add(connection);
    }

    private void ClearPreviewConnections()
    {
        if (_previewConnections.Count == 0)
        {
            return;
        }
        foreach (ScriptConnectionViewModel connection in _previewConnections)
        {
            Connections.Remove(connection);
        }
        _previewConnections.Clear();
    }

    private IEnumerable<ScriptConnectorViewModel> ConnectorsOf(ScriptNodeBaseViewModel node)
    {
        // Case and switch end nodes have no connectors listed, so dragging one hides every
        // non-preview wire.
        return node switch
        {
            CommandNodeViewModel commandNode => new[] { commandNode.Input, commandNode.Output },
            GroupNodeViewModel groupNode => new[] { groupNode.Input, groupNode.Output },
            SwitchNodeViewModel switchNode => SwitchSubtreeConnectors(switchNode),
            _ => Array.Empty<ScriptConnectorViewModel>(),
        };
    }

    // All connectors of a switch block, including its cases, case elements, nested switches and switch end.
    private IEnumerable<ScriptConnectorViewModel> SwitchSubtreeConnectors(SwitchNodeViewModel switchNode)
    {
        // Lazy iterator over a switch block. The visited set stops a switch from being walked
        // twice. Groups in lanes add only their own two connectors, because their contents are not
        // rendered.
        Stack<SwitchNodeViewModel> pending = new Stack<SwitchNodeViewModel>();
        HashSet<SwitchNodeViewModel> visited = new HashSet<SwitchNodeViewModel>();
        pending.Push(switchNode);
        while (pending.Count > 0)
        {
            SwitchNodeViewModel current = pending.Pop();
            // Add returns false for a switch already seen, which skips it.
            if (!visited.Add(current))
            {
                continue;
            }
            yield return current.Input;
            foreach (ScriptConnectorViewModel output in current.Outputs)
            {
                yield return output;
            }
            foreach (ScriptingSwitchCase caseObj in current.Switch.AllCases)
            {
                if (_nodeBySwitchCase.TryGetValue(caseObj, out SwitchCaseNodeViewModel caseNode))
                {
                    yield return caseNode.Input;
                    yield return caseNode.Output;
                }
                foreach (ScriptingElementBase element in caseObj.CaseElements)
                {
                    if (!_nodeByElement.TryGetValue(element, out ScriptNodeBaseViewModel elementNode))
                    {
                        continue;
                    }
                    // Nested switches are queued instead of recursed into, so deep nesting does
                    // not grow the call stack.
                    if (elementNode is SwitchNodeViewModel nestedSwitch)
                    {
                        pending.Push(nestedSwitch);
                    }
                    else
                    {
                        yield return elementNode.Input;
                        yield return elementNode.Output;
                    }
                }
            }
            // The end node's inputs and output belong to the block, so wires into and out of the
            // end count as touching the dragged switch.
            if (_switchEndBySwitch.TryGetValue(current.Switch, out SwitchEndNodeViewModel switchEndNode))
            {
                foreach (ScriptConnectorViewModel input in switchEndNode.Inputs)
                {
                    yield return input;
                }
                yield return switchEndNode.Output;
            }
        }
    }

    // Handles all special drop targets in priority order: case > switch-end > switch > group.
    private SpecialDropTarget ResolveSpecialDropTarget(ScriptNodeBaseViewModel closest, ScriptingElementBase element, double mouseX, double mouseY)
    {
        // Point hits are tested first in the order case, case lane, switch end, switch, group.
        // Only when none of these hits and a closest node exists does the closest node's
        // box-overlap test run, in the same order.
        SwitchCaseNodeViewModel caseHit = HitTestCaseNode(mouseX, mouseY);
        // True when the point falls in a case lane according to ClassifyLane. Lanes inside the
        // dragged switch's own subtree are excluded. Such a point skips the switch-end, switch and
        // group tests and the overlap fallback, so the reorder engine places it in the lane.
        bool isPlaceholderCaseHit =
            caseHit == null &&
            closest != null &&
            DragToReorderEngine.ClassifyLane(mouseX, mouseY, BuildCaseLanes(), laneKey => element is ScriptingSwitch sw && IsDescendantCase(laneKey, sw)) != null;
        SwitchEndNodeViewModel switchEndHit = caseHit == null && !isPlaceholderCaseHit ? HitTestSwitchEndNode(mouseX, mouseY) : null;
        SwitchNodeViewModel switchHit = caseHit == null && switchEndHit == null ? HitTestSwitchNode(mouseX, mouseY) : null;
        // The closest node is excluded, so a dragged group cannot target itself.
        GroupNodeViewModel groupHit = caseHit == null && switchEndHit == null && switchHit == null
            ? HitTestGroupNode(mouseX, mouseY, closest)
            : null;
        // A switch is never a drop target for itself.
        if (switchHit != null && ReferenceEquals(element, switchHit.Switch))
        {
            switchHit = null;
        }
        // Overlap fallback for when the cursor lies on nothing: the dragged node's box is tested
        // against case, switch end, switch and group nodes in turn.
        if (caseHit == null && switchEndHit == null && switchHit == null && groupHit == null && closest != null && !isPlaceholderCaseHit)
        {
            caseHit = FindOverlappingCaseNode(closest);
            if (caseHit == null)
            {
                switchEndHit = FindOverlappingSwitchEnd(closest);
                if (switchEndHit == null)
                {
                    switchHit = FindOverlappingSwitchNode(closest);
                    if (switchHit != null && ReferenceEquals(element, switchHit.Switch))
                    {
                        switchHit = null;
                    }
                    if (switchHit == null)
                    {
                        groupHit = FindOverlappingGroupNode(closest);
                    }
                }
            }
        }
        return new SpecialDropTarget { CaseHit = caseHit, SwitchEndHit = switchEndHit, SwitchHit = switchHit, GroupHit = groupHit };
    }

    public async Task OnDragCompletedAsync(double mouseX, double mouseY)
    {
        // Waiting on the gate queues a second drop behind the first. ConfigureAwait(true) resumes
        // on the captured context, which the collection and property changes below need.
        await _dragCommitGate.WaitAsync().ConfigureAwait(true);
        try
        {
            // EndDrag may already have run and cleared DraggedNode; the held reference covers
            // that, and is consumed here so it cannot leak into a later drop.
            ScriptNodeBaseViewModel draggedNode = DraggedNode ?? _lastDraggedNode;
            _lastDraggedNode = null;
            // Clears the preview wires and highlight, and snaps back if a preview was shown, so
            // the commit starts from committed positions.
            EndDrag();

            if (_lastElements == null)
            {
                return;
            }

            // Reflow is suspended for the commit, so size changes raised while the model is
            // rewritten do not re-run the layout in between.
            IsGraphBusy = true;
            try
            {
                // Let the UI settle before committing; the reorder computation runs on a worker.
                await Task.Yield();
                bool changed;
                // Without a recorded drag, the nearest element node is used. With no node at all,
                // the element is null and the engine runs with HasDraggedNode false.
                ScriptNodeBaseViewModel draggedForCommit = draggedNode ?? FindClosestDraggableNode(mouseX, mouseY);
                ScriptingElementBase draggedElement = NodeToElement(draggedForCommit);
                SpecialDropTarget specialTarget = ResolveSpecialDropTarget(draggedForCommit, draggedElement, mouseX, mouseY);
                if (specialTarget.Any)
                {
                    // Same target priority as the preview: case, then switch end, then switch,
                    // then group. Each move checks its own guards and reports whether it changed
                    // anything.
                    if (draggedElement != null && specialTarget.CaseHit != null)
                    {
                        changed = MoveElementToBeginningOfCase(draggedElement, specialTarget.CaseHit.Case);
                    }
                    else if (draggedElement != null && specialTarget.SwitchEndHit?.SwitchEnd.OwnerSwitch != null)
                    {
                        changed = MoveElementAfterSwitch(draggedElement, specialTarget.SwitchEndHit.SwitchEnd.OwnerSwitch);
                    }
                    else if (draggedElement != null && specialTarget.SwitchHit != null)
                    {
                        changed = MoveElementBeforeSwitch(draggedElement, specialTarget.SwitchHit.Switch);
                    }
                    else if (draggedElement != null && specialTarget.GroupHit != null)
                    {
                        changed = MoveElementToEndOfGroup(draggedElement, specialTarget.GroupHit.Group);
                    }
                    else
                    {
                        // A special target with no element, such as a dragged case node, changes
                        // nothing.
                        changed = false;
                    }
                }
                else
                {
                    // The context is built on the UI thread from node positions before the hop;
                    // only Compute runs on the worker.
                    var context = BuildEngineContext(draggedElement, mouseX, mouseY);
                    var result = await Task.Run(() => DragToReorderEngine.Compute(context)).ConfigureAwait(true);
                    // The top list and each lane are rewritten in place; the |= makes a change in
                    // any of them count.
                    changed = ApplyElementList(_lastElements, result.TopLevelOrder.ToList());
                    foreach ((ScriptingSwitchCase caseObj, IReadOnlyList<ScriptingElementBase> ordered) in result.LaneOrders)
                    {
                        changed |= ApplyElementList(caseObj.CaseElements, ordered.ToList());
                    }
                }

                // A changed drop raises NodeOrderChanged and leaves the nodes as they are here; an
                // unchanged drop relays out the existing nodes.
                if (changed)
                {
                    NodeOrderChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // No-op drops snap back to the computed layout.
                    SnapToComputedLayout();
                }
            }
            finally
            {
                IsGraphBusy = false;
            }
        }
        finally
        {
            // Released in finally, so an exception during the commit does not block later drops.
            _dragCommitGate.Release();
        }
    }

    // Re-applies the current active-scope auto-layout on demand, without rebuilding bindings (which would clear selection).
    public void RefreshLayout()
    {
        // Existing nodes and selection stay; only locations are recomputed.
        SnapToComputedLayout();
    }

    // Re-applies the computed layout to the existing nodes without rebuilding them.
    private void SnapToComputedLayout()
    {
        if (_lastElements == null || _lastElements.Count == 0)
        {
            return;
        }
        var sizeHints = HarvestSizeHints();
        // Sorted by OrderNo like the full rebuild, so a snap-back matches what a rebuild would
        // show.
        var active = _lastElements.OrderBy(e => e.OrderNo).ToList();
        // No lane orders are passed, unlike the preview path.
        LayoutResult layout = _layoutEngine.ComputeLayout(active, sizeHints);
        ApplyLayout(layout, null);
    }

    // Builds the topology context consumed by the pure engine functions (reorder mode only).
    private DragReorderContext<ScriptingElementBase, ScriptingSwitchCase> BuildEngineContext(
        ScriptingElementBase draggedElement, double mouseX, double mouseY)
    {
        // Only command, switch and group nodes take part, the palette ghost included. X is the
        // node's left edge and Y its vertical centre.
        var nodes = Nodes
            .Where(n => n is CommandNodeViewModel or SwitchNodeViewModel or GroupNodeViewModel)
            .Select(n => NodeToElement(n) is { } el ? (n, el) : default)
            .Where(p => p.el != null)
            .Select(p => new NodePlacement<ScriptingElementBase>
            {
                Key = p.el,
                X = p.n.Location.X,
                Y = p.n.Location.Y + p.n.Size.Height / 2.0,
                Width = p.n.Size.Width
            })
            .ToList();

        return new DragReorderContext<ScriptingElementBase, ScriptingSwitchCase>
        {
            Nodes = nodes,
            Lanes = BuildCaseLanes(),
            IsExcluded = (el, caseObj) => el is ScriptingSwitch sw && IsDescendantCase(caseObj, sw),
            DraggedNode = draggedElement,
            HasDraggedNode = draggedElement != null,
            MouseX = mouseX,
            MouseY = mouseY
        };
    }

    // Case lane geometry: Y/MinX from the switch case node, MaxX from the owning switch end.
    private List<CaseLane<ScriptingSwitchCase>> BuildCaseLanes()
    {
        // The X of each switch end, keyed by its owning switch, marks the right boundary of that
        // switch's lanes.
        var switchEndX = new Dictionary<ScriptingSwitch, double>();
        foreach (SwitchEndNodeViewModel switchEnd in Nodes.OfType<SwitchEndNodeViewModel>())
        {
            ScriptingSwitch owner = switchEnd.SwitchEnd.OwnerSwitch;
            if (owner != null)
            {
                switchEndX[owner] = switchEnd.Location.X;
            }
        }

        // A lane runs from the case node's right edge to its switch end's X, level with the case
        // centre. A case at X 300 with width 120 and its end at X 900 gives a lane from 420 to
        // 900; without an end node it is open to the right.
        return [.. Nodes.OfType<SwitchCaseNodeViewModel>().Select(cn => new CaseLane<ScriptingSwitchCase>
        {
            Key = cn.Case,
            Y = cn.Location.Y + cn.Size.Height / 2.0,
            MinX = cn.Location.X + cn.Size.Width,
            MaxX = switchEndX.TryGetValue(cn.ParentSwitch, out double endX) ? endX : double.MaxValue
        })];
    }


    /// <summary>
    /// Applies the computed layout to the view model.
    /// </summary>
    /// <param name="layout">The layout.</param>
    /// <param name="excludeNode">The node to exclude from the layout, this is necessary if the node is not removed yet but just drawn as ghost in another place.</param>
    private void ApplyLayout(LayoutResult layout, ScriptNodeBaseViewModel excludeNode = null)
    {
        // Nodes that the layout does not position keep their current location.
        foreach (var node in Nodes)
        {
            // The excluded node, the dragged one during a preview, keeps the location the view
            // gave it.
            if (node == excludeNode)
            {
                continue;
            }
            switch (node)
            {
                case CommandNodeViewModel commandNode:
                    if (layout.ElementPositions.TryGetValue(commandNode.Command, out Point cmdPos))
                    {
                        commandNode.Location = cmdPos;
                    }
                    break;
                case SwitchNodeViewModel switchNode:
                    if (layout.ElementPositions.TryGetValue(switchNode.Switch, out Point swPos))
                    {
                        switchNode.Location = swPos;
                    }
                    break;
                case GroupNodeViewModel groupNode:
                    if (layout.ElementPositions.TryGetValue(groupNode.Group, out Point grpPos))
                    {
                        groupNode.Location = grpPos;
                    }
                    break;
                case SwitchCaseNodeViewModel caseNode:
                    if (layout.CasePositions.TryGetValue(caseNode.Case, out Point casePos))
                    {
                        caseNode.Location = casePos;
                    }
                    break;
                case SwitchEndNodeViewModel switchEndNode:
                    if (switchEndNode.SwitchEnd.OwnerSwitch != null &&
                        layout.SwitchEndPositions.TryGetValue(switchEndNode.SwitchEnd.OwnerSwitch, out Point endPos))
                    {
                        switchEndNode.Location = endPos;
                    }
                    break;
            }
        }
    }

    private void RestoreDragStartPositions()
    {
        if (_dragStartPositions == null)
        {
            return;
        }
        foreach (ScriptNodeBaseViewModel node in Nodes)
        {
            // Nodes missing from the snapshot, such as ghosts added after BeginDrag, keep their
            // location.
            if (node != DraggedNode && _dragStartPositions.TryGetValue(node, out Point u))
            {
                node.Location = u;
            }
        }
    }

    public bool IsAddingElement
    {
        get
        {
            return this._isAddingElement;
        }
        set
        {
            // No equality check, so every assignment raises all notifications and requeries the
            // commands.
            this._isAddingElement = value;
            OnPropertyChanged(nameof(IsAddingElement));
            OnPropertyChanged(nameof(IsAddCaseButtonEnabled));
            OnPropertyChanged(nameof(IsAddCommandButtonEnabled));
            OnPropertyChanged(nameof(IsAddSwitchButtonEnabled));
            // Only commands created so far are requeried; the rest read the flag when first
            // created.
            _addCommandAfterSelectedCommand?.NotifyCanExecuteChanged();
            _addSwitchAfterSelectedCommand?.NotifyCanExecuteChanged();
            _addGroupCommand?.NotifyCanExecuteChanged();
            _addSwitchCaseToSelectedCommand?.NotifyCanExecuteChanged();
            _groupOrUngroupSelectionCommand?.NotifyCanExecuteChanged();
        }
    }

    public bool IsAddCommandButtonEnabled => !IsAddingElement;
    public bool IsAddSwitchButtonEnabled => !IsAddingElement;
    /// <summary>
    /// Grouping is not tied to IsAddingElement here; the group command itself checks it in
    /// CanExecute.
    /// </summary>
    public bool IsGroupButtonEnabled => true;
    public bool IsAddCaseButtonEnabled => !IsAddingElement;

    // True when the point lies on, or the nearest node overlaps, a node that can take a drop.
    public bool IsMouseOverDropTarget(double canvasX, double canvasY)
    {
        // Switch-end and case point hits count at once. The remaining tests need the nearest
        // element node and ignore a switch or group that is that node's own element.
        if (HitTestSwitchEndNode(canvasX, canvasY) is not null)
        {
            return true;
        }
        if (HitTestCaseNode(canvasX, canvasY) is not null)
        {
            return true;
        }
        // The nearest node to the point stands in for the dragged node in the overlap tests.
        ScriptNodeBaseViewModel closestNode = FindClosestDraggableNode(canvasX, canvasY);
        if (closestNode is null)
        {
            return false;
        }
        ScriptingElementBase element = NodeToElement(closestNode);
        SwitchNodeViewModel target = HitTestSwitchNode(canvasX, canvasY);
        if (target != null && !ReferenceEquals(element, target.Switch))
        {
            return true;
        }
        GroupNodeViewModel groupTarget = HitTestGroupNode(canvasX, canvasY);
        if (groupTarget != null && !ReferenceEquals(element, groupTarget.Group))
        {
            return true;
        }
        if (FindOverlappingSwitchEnd(closestNode) != null)
        {
            return true;
        }
        if (FindOverlappingCaseNode(closestNode) != null)
        {
            return true;
        }
        SwitchNodeViewModel overlapSwitch = FindOverlappingSwitchNode(closestNode);
        if (overlapSwitch != null && !ReferenceEquals(element, overlapSwitch.Switch))
        {
            return true;
        }
        GroupNodeViewModel overlapGroup = FindOverlappingGroupNode(closestNode);
        return overlapGroup != null && !ReferenceEquals(element, overlapGroup.Group);
    }

    // Single selection view over SelectedNodes; null unless exactly one node is selected.
    public ScriptNodeBaseViewModel SelectedNode
    {
        get
        {
            // Multi-selection reads as null, so the single-item edit properties hide.
            return SelectedNodes.Count == 1 ? SelectedNodes[0] : null;
        }
        set
        {
            // Same-value and empty-to-null assignments are no-ops.
            if (SelectedNodes.Count == 1 && ReferenceEquals(SelectedNodes[0], value))
            {
                return;
            }
            if (SelectedNodes.Count == 0 && value == null)
            {
                return;
            }

            // Suppress the per-node IsSelected mirroring while the selection is rewritten.
            _updatingSelection = true;
            try
            {
                // Every node except the new value is unflagged, so the new value does not flip
                // from selected to unselected and back.
                foreach (ScriptNodeBaseViewModel node in SelectedNodes.Where(node => !ReferenceEquals(node, value)))
                {
                    node.IsSelected = false;
                }
                SelectedNodes.Clear();
                if (value != null)
                {
                    value.IsSelected = true;
                    SelectedNodes.Add(value);
                }
            }
            finally
            {
                _updatingSelection = false;
            }
            // Runs after the flag is reset, so the handlers it triggers see the final selection.
            NotifySelectionChanged();
        }
    }

    private void NotifySelectionChanged()
    {
        // The multi-select flags are updated before the notifications, so views bound to them see
        // consistent state.
        UpdateMultiSelectedFlags();

        OnPropertyChanged(nameof(SelectedNode));
        OnPropertyChanged(nameof(IsCommandEditVisible));
        OnPropertyChanged(nameof(IsSwitchEditVisible));
        OnPropertyChanged(nameof(IsEditEnabled));
        OnPropertyChanged(nameof(IsNothingSelected));
        OnPropertyChanged(nameof(SelectedCommandNode));
        OnPropertyChanged(nameof(SelectedSwitchNode));
        OnPropertyChanged(nameof(SelectedCommandModel));
        OnPropertyChanged(nameof(SelectedSwitchModel));
        OnPropertyChanged(nameof(CanGroupSelection));
        OnPropertyChanged(nameof(IsUngroupMode));
        OnPropertyChanged(nameof(IsGroupMode));
        OnPropertyChanged(nameof(IsAddGroupMode));
        _deleteSelectedNodeCommand?.NotifyCanExecuteChanged();
        _duplicateSelectedNodeCommand?.NotifyCanExecuteChanged();
        _renameSelectedNodeCommand?.NotifyCanExecuteChanged();
        // Group/Ungroup label and enabled state follow the selection run (Group vs Ungroup, no contiguous run disables it).
        _groupOrUngroupSelectionCommand?.NotifyCanExecuteChanged();
        _addSwitchCaseToSelectedCommand?.NotifyCanExecuteChanged();
    }

    // Keeps the multi-select flags in sync with the ordered selection collection.
    private void UpdateMultiSelectedFlags()
    {
        // Two selected nodes flag both; a single selection flags none.
        bool multi = SelectedNodes.Count > 1;
        foreach (var node in Nodes)
        {
            node.IsMultiSelected = multi && node.IsSelected;
        }
    }

    /// <summary>
    /// True while the SelectedNode setter rewrites the selection; OnNodePropertyChanged then
    /// ignores IsSelected changes, so SelectedNodes is not edited twice.
    /// </summary>
    private bool _updatingSelection;

    public bool IsCommandEditVisible => SelectedNode is CommandNodeViewModel;
    /// <summary>
    /// Selecting a case node also opens the switch editor, and SelectedSwitchModel maps the case to
    /// its parent switch.
    /// </summary>
    public bool IsSwitchEditVisible => SelectedNode is SwitchNodeViewModel or SwitchCaseNodeViewModel;
    public bool IsEditEnabled => IsCommandEditVisible || IsSwitchEditVisible;
    public bool IsNothingSelected => SelectedNode == null;
    public CommandNodeViewModel SelectedCommandNode => SelectedNode as CommandNodeViewModel;
    public SwitchNodeViewModel SelectedSwitchNode => SelectedNode as SwitchNodeViewModel;
    public ScriptingCommand SelectedCommandModel => SelectedCommandNode?.Command;
    public ScriptingSwitch SelectedSwitchModel => SelectedNode switch
    {
        SwitchNodeViewModel sw => sw.Switch,
        SwitchCaseNodeViewModel caseNode => caseNode.ParentSwitch,
        _ => null,
    };

    public event EventHandler AddCommandRequested;
    public event EventHandler AddSwitchRequested;
    public event EventHandler AddGroupRequested;
    public event EventHandler DeleteNodeRequested;
    public event EventHandler DuplicateNodeRequested;
    public event EventHandler NodeRenamed;
    // Raised when a drag-drop reorder changed the script, so the document can be marked dirty.
    public event EventHandler NodeOrderChanged;

    private RelayCommand _addCommandAfterSelectedCommand;

    private RelayCommand<ScriptNodeBaseViewModel> _duplicateSelectedNodeCommand;

    /// <summary>
    /// A node passed as parameter is selected first, so the DuplicateNodeRequested handler can read
    /// it from SelectedNode.
    /// </summary>
    public ICommand DuplicateSelectedNodeCommand =>
        _duplicateSelectedNodeCommand ??= new RelayCommand<ScriptNodeBaseViewModel>(
            node => { if (node != null) { SelectedNode = node; } DuplicateNodeRequested?.Invoke(this, EventArgs.Empty); },
            node =>
            {
                // Without a parameter the current single selection is checked; only command,
                // switch and group nodes can be duplicated.
                if (IsReadOnly)
                {
                    return false;
                }
                var target = node ?? SelectedNode;
                return target is CommandNodeViewModel or SwitchNodeViewModel or GroupNodeViewModel;
            });

    public event EventHandler<Point> BringIntoViewRequested;
    // Raised when a palette item is dropped, with the resolved insertion point.
    public event EventHandler<ScriptPaletteDropEventArgs> PaletteDropRequested;

    /// <summary>
    /// Raised to add a new case to the selected switch.
    /// </summary>
    public event EventHandler AddSwitchCaseRequested;

    internal void RequestBringIntoView(Point canvasLocation)
    {
        BringIntoViewRequested?.Invoke(this, canvasLocation);
    }

    /// <summary>
    /// Brings a found node into view if auto-navigation is enabled.
    /// Selects the node and requests the view to scroll to it.
    /// </summary>
    /// <param name="node">The node to navigate to.</param>
    public void NavigateToNode(ScriptNodeBaseViewModel node)
    {
        if (AutoNavigation && node != null)
        {
            SelectedNode = node;
            // The view receives the node's centre in canvas coordinates.
            RequestBringIntoView(node.Center);
        }
    }

    /// <summary>
    /// Command to request a new command after the selected node.
    /// </summary>
    public ICommand AddCommandAfterSelectedCommand =>
        _addCommandAfterSelectedCommand ??= new RelayCommand(() => AddCommandRequested?.Invoke(this, EventArgs.Empty),
            () => !_isAddingElement
        );

    private RelayCommand _addSwitchAfterSelectedCommand;
    /// <summary>
    /// Command to request a new switch after the selected node.
    /// </summary>
    public ICommand AddSwitchAfterSelectedCommand =>
        _addSwitchAfterSelectedCommand ??= new RelayCommand(() => AddSwitchRequested?.Invoke(this, EventArgs.Empty),
            () => !_isAddingElement
        );

    // Requests a new group next to the selected node.
    private RelayCommand _addGroupCommand;
    public ICommand AddGroupCommand =>
        _addGroupCommand ??= new RelayCommand(
            () => AddGroupRequested?.Invoke(this, EventArgs.Empty),
            () => !_isAddingElement
        );

    /// <summary>
    /// The add-case command needs exactly one switch node selected; a selected case node does not
    /// count, because SelectedSwitchNode is null then.
    /// </summary>
    private RelayCommand _addSwitchCaseToSelectedCommand;

    /// <summary>
    /// Command to add a new case to the selected switch.
    /// </summary>
    public ICommand AddSwitchCaseToSelectedCommand =>
        _addSwitchCaseToSelectedCommand ??= new RelayCommand(
            () => AddSwitchCaseRequested?.Invoke(this, EventArgs.Empty),
            () => !_isAddingElement && SelectedSwitchNode != null
        );

    private RelayCommand<ScriptNodeBaseViewModel> _deleteSelectedNodeCommand;
    /// <summary>
    /// Same pattern as duplicate: the parameter becomes the selection before DeleteNodeRequested is
    /// raised.
    /// </summary>
    public ICommand DeleteSelectedNodeCommand =>
        _deleteSelectedNodeCommand ??= new RelayCommand<ScriptNodeBaseViewModel>(
            node => { if (node != null) { SelectedNode = node; } DeleteNodeRequested?.Invoke(this, EventArgs.Empty); },
            CanDeleteSelectedNode
        );

    private bool CanDeleteSelectedNode(ScriptNodeBaseViewModel node)
    {
        if (IsReadOnly)
        {
            return false;
        }
        // Case and switch end nodes cannot be deleted through this command.
        var target = node ?? SelectedNode;
        return target is CommandNodeViewModel or SwitchNodeViewModel or GroupNodeViewModel;
    }

    /// <summary>
    /// True when the selection forms a contiguous sibling run that can be grouped.
    /// </summary>
    public bool CanGroupSelection =>
        !IsReadOnly && !IsUngroupMode && SelectedNodes.Count >= 1 && IsContiguousSiblingRun(ResolveSwitchSubtreeSelection(SelectedNodes));

    /// <summary>
    /// Canonicalizes a selection that touches switch blocks to the outermost selected switches.
    /// </summary>
    /// <remarks>
    /// The result holds the node of each confirmed outermost switch first, followed by every selected node
    /// that does not belong to one of those switch blocks.
    /// </remarks>
    private List<ScriptNodeBaseViewModel> ResolveSwitchSubtreeSelection(ObservableCollection<ScriptNodeBaseViewModel> nodes)
    {
        // A single node passes through unchanged. A single command, for example, is a contiguous
        // run of one, so it can be grouped.
        if (nodes.Count < 2)
        {
            return nodes.ToList();
        }
        // Switches touched by any selected switch, case or end node.
        List<ScriptingSwitch> touched = CollectTouchedSwitches(nodes);
        if (touched.Count == 0)
        {
            return nodes.ToList();
        }
        // Example: selecting switch S, its case C, command X inside C, and command Y after S gives
        // the result [S, Y]. C and X fall inside S, and S's own node is excluded below, so it
        // appears only once.
        List<ScriptingSwitch> confirmed = ConfirmOutermostTouchedSwitches(touched, nodes);
        List<ScriptNodeBaseViewModel> result = new List<ScriptNodeBaseViewModel>(nodes.Count);
        // Confirmed switches come first, as their switch nodes.
        result.AddRange(confirmed.Select(root => FindNodeByElement(root)).Where(switchNode => switchNode != null));
        // Keeps the selected nodes that lie outside every confirmed switch block.
        foreach (ScriptNodeBaseViewModel n in nodes.Where(candidate => !ShouldExcludeFromCanonicalSelection(candidate, confirmed)))
        {
            result.Add(n);
        }
        return result;
    }

    // Collects the switch each selected switch, case or switch-end node belongs to.
    private static List<ScriptingSwitch> CollectTouchedSwitches(IEnumerable<ScriptNodeBaseViewModel> nodes)
    {
        List<ScriptingSwitch> touched = new List<ScriptingSwitch>();
        foreach (ScriptNodeBaseViewModel node in nodes)
        {
            // Commands and groups touch no switch here.
            ScriptingSwitch owner = node switch
            {
                SwitchNodeViewModel sw => sw.Switch,
                SwitchCaseNodeViewModel caseNode => caseNode.ParentSwitch,
                SwitchEndNodeViewModel end => end.SwitchEnd.OwnerSwitch,
                _ => null
            };
            if (owner != null)
            {
                touched.Add(owner);
            }
        }
        return touched;
    }

    // Keeps the touched switches no other touched switch contains, and only those with a selected switch or element node inside them.
    private static List<ScriptingSwitch> ConfirmOutermostTouchedSwitches(List<ScriptingSwitch> touched, IEnumerable<ScriptNodeBaseViewModel> nodes)
    {
        List<ScriptingSwitch> distinctTouched = touched.Distinct().ToList();
        // The first filter drops switches contained in another touched switch. The second keeps a
        // switch only if a selected non-case, non-end node is that switch or lies inside it.
        // Selecting a lone case node therefore confirms nothing.
        return distinctTouched.Where(s => !distinctTouched.Any(other => !ReferenceEquals(other, s) && IsSameOrWithinSubtree(other, s))).Where(root => nodes.Any(n =>
            n is not SwitchCaseNodeViewModel and not SwitchEndNodeViewModel &&
            NodeToElement(n) is { } element &&
            IsSameOrWithinSubtree(root, element))).ToList();
    }

    private static bool ShouldExcludeFromCanonicalSelection(ScriptNodeBaseViewModel node, List<ScriptingSwitch> confirmed)
    {
        ScriptingSwitch owner = node switch
        {
            SwitchCaseNodeViewModel c => c.ParentSwitch,
            SwitchEndNodeViewModel e => e.SwitchEnd.OwnerSwitch,
            _ => null
        };
        // Case and end nodes are excluded only when their switch lies inside a confirmed block.
        // Otherwise they stay, and the contiguity check then rejects them because they have no
        // element.
        if (owner != null)
        {
            return confirmed.Any(root => IsSameOrWithinSubtree(root, owner));
        }
        ScriptingElementBase element = NodeToElement(node);
        // Element-less nodes of other types are dropped; element nodes are dropped when they lie
        // within a confirmed switch.
        return element == null || confirmed.Any(root => IsSameOrWithinSubtree(root, element));
    }

    // Whether the target element is the root or anywhere inside the root's nested element subtree.
    private static bool IsSameOrWithinSubtree(ScriptingElementBase root, ScriptingElementBase target)
    {
        if (ReferenceEquals(root, target))
        {
            return true;
        }
        // Walks case lists and group lists alike, so a group's contents count as inside it.
        Stack<ScriptingElementBase> toVisit = new Stack<ScriptingElementBase>();
        toVisit.Push(root);
        while (toVisit.Count > 0)
        {
            foreach (List<ScriptingElementBase> childList in GetChildElementLists(toVisit.Pop()))
            {
                foreach (ScriptingElementBase child in childList)
                {
                    if (ReferenceEquals(child, target))
                    {
                        return true;
                    }
                    toVisit.Push(child);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Exactly one selected group turns the group command into Ungroup.
    /// </summary>
    public bool IsUngroupMode =>
        !IsReadOnly && SelectedNodes.Count == 1 && SelectedNodes[0] is GroupNodeViewModel;

    /// <summary>
    /// True when at least one node is selected and the selection is not a single group.
    /// </summary>
    public bool IsGroupMode =>
        !IsReadOnly && SelectedNodes.Count >= 1 && !IsUngroupMode;

    /// <summary>
    /// True while nothing is selected.
    /// </summary>
    public bool IsAddGroupMode => !IsReadOnly && SelectedNodes.Count == 0;

    /// <summary>
    /// True when every selected node maps to a scripting element in the same containing list with contiguous indices.
    /// </summary>
    internal bool IsContiguousSiblingRun(List<ScriptNodeBaseViewModel> nodes)
    {
        List<ScriptingElementBase> elements = new List<ScriptingElementBase>(nodes.Count);
        foreach (ScriptNodeBaseViewModel node in nodes)
        {
            ScriptingElementBase element = NodeToElement(node);
            // Case and end nodes have no element, so any of them in the list makes the run
            // invalid.
            if (element == null)
            {
                return false;
            }
            elements.Add(element);
        }

        IList<ScriptingElementBase> containingList = null;
        foreach (ScriptingElementBase element in elements)
        {
            // All elements must sit in the very same list instance; siblings from two different
            // cases fail.
            IList<ScriptingElementBase> list = FindElementInAnyList(element).List;
            if (list == null)
            {
                return false;
            }
            if (containingList == null)
            {
                containingList = list;
            }
            else if (!ReferenceEquals(containingList, list))
            {
                return false;
            }
        }

        // An empty list leaves containingList null and is not a run.
        if (containingList == null)
        {
            return false;
        }
        // The sorted indices must rise by exactly one. [2, 3, 4] passes; [2, 4] fails, and so does
        // the duplicate [3, 3], because 3 is not 3 + 1.
        var indices = elements.Select(e => IndexOfReference(containingList, e)).OrderBy(i => i).ToList();
        if (indices.Any(i => i < 0))
        {
            return false;
        }
        for (int i = 1; i < indices.Count; i++)
        {
            if (indices[i] != indices[i - 1] + 1)
            {
                return false;
            }
        }
        return true;
    }

    private static int IndexOfReference(IList<ScriptingElementBase> list, ScriptingElementBase element)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (ReferenceEquals(list[i], element))
            {
                return i;
            }
        }
        return -1;
    }

    private RelayCommand _groupOrUngroupSelectionCommand;

    public event EventHandler GroupRequested;
    public event EventHandler UngroupRequested;

    /// <summary>
    /// A single selected group ungroups; otherwise the selection groups when CanGroupSelection
    /// holds, and the action does nothing in any other state.
    /// </summary>
    public ICommand GroupOrUngroupSelectionCommand =>
        _groupOrUngroupSelectionCommand ??= new RelayCommand(
            () =>
            {
                if (IsUngroupMode)
                {
                    UngroupRequested?.Invoke(this, EventArgs.Empty);
                }
                else if (CanGroupSelection)
                {
                    // Only a single selected group flips to Ungroup; everything else groups (contiguity checked in CanGroupSelection).
                    GroupRequested?.Invoke(this, EventArgs.Empty);
                }
            },
            () => !_isAddingElement && (CanGroupSelection || IsUngroupMode));

    /// <summary>
    /// Routes a palette drop: a case needs a switch under the cursor, a drop on a group goes into that group, anything else is inserted at the resolved sibling position.
    /// </summary>
    /// <param name="nodeType">The palette node type.</param>
    /// <param name="canvasX">Drop X.</param>
    /// <param name="canvasY">Drop Y.</param>
    public void HandlePaletteDrop(ScriptPaletteNodeType nodeType, double canvasX, double canvasY)
    {
        // A case drop is reported only with a switch under the point; elsewhere it is discarded
        // without an event.
        if (nodeType == ScriptPaletteNodeType.SwitchCase)
        {
            EndPalettePreview();
            SwitchNodeViewModel hitSwitch = HitTestSwitchNode(canvasX, canvasY);
            if (hitSwitch == null)
            {
                return;
            }
            PaletteDropRequested?.Invoke(this, new ScriptPaletteDropEventArgs(nodeType, null, null, hitSwitch, null));
            return;
        }

        // A drop on an existing group nests the new item into that group.
        GroupNodeViewModel hitGroup = HitTestGroupNode(canvasX, canvasY, _paletteGhostNode);
        // The hit test skips the ghost, which would otherwise catch the drop itself when a group
        // is dragged from the palette.
        if (hitGroup != null)
        {
            EndPalettePreview();
            PaletteDropRequested?.Invoke(this, new ScriptPaletteDropEventArgs(nodeType, null, null, null, hitGroup));
            return;
        }

        // Resolve the insertion point while the preview ghost is still present, then clear the preview.
        (ScriptNodeBaseViewModel committedCommandAnchor, SwitchCaseNodeViewModel committedCaseAnchor) = ResolveCommittedInsertionPoint(canvasX, canvasY);
        // The insertion point is resolved above, before this call, because removing the ghost and
        // snapping back moves the nodes it depends on.
        EndPalettePreview();
        PaletteDropRequested?.Invoke(this, new ScriptPaletteDropEventArgs(nodeType, committedCommandAnchor, committedCaseAnchor, null, null));
    }

    /// <summary>
    /// Commit-time insertion point for a palette drop. While a preview ghost is shown, the position predicted by the preview wins, so the preview and the committed node agree; without a ghost the plain drop target resolution is used.
    /// </summary>
    /// <returns>Command anchor and case anchor.</returns>
    private (ScriptNodeBaseViewModel CommandAnchor, SwitchCaseNodeViewModel CaseAnchor) ResolveCommittedInsertionPoint(double canvasX, double canvasY)
    {
        // Without a ghost, as for types that produce none, plain geometric hit testing decides.
        if (_paletteGhostNode == null)
        {
            return ResolveDropTarget(canvasX, canvasY);
        }
        SpecialDropTarget specialTarget = ResolveSpecialDropTarget(_paletteGhostNode, _paletteGhostElement, canvasX, canvasY);
        // Group and rejected-case positions have no place in a sibling order, so they fall back to
        // geometry.
        if (specialTarget.GroupHit != null || IsRejectedCaseHit(specialTarget, _paletteGhostElement))
        {
            return ResolveDropTarget(canvasX, canvasY);
        }
        // Recomputes the same order the last preview frame showed, so the committed node lands
        // where the ghost was.
        var result = specialTarget.Any
            ? BuildSpecialTargetResult(_paletteGhostElement, specialTarget)
            : DragToReorderEngine.Compute(BuildEngineContext(_paletteGhostElement, canvasX, canvasY));
        (IReadOnlyList<ScriptingElementBase> container, int index, ScriptingSwitchCase laneHost) = FindDraggedPosition(result, _paletteGhostElement);
        if (container == null)
        {
            return ResolveDropTarget(canvasX, canvasY);
        }
        ScriptingElementBase previousElement = index > 0 ? container[index - 1] : null;
        // The anchor is the node of the element right before the ghost. For lane [A, ghost, B] the
        // result is (A, that case); for top level [ghost, A] it is (null, null).
        ScriptNodeBaseViewModel commandAnchor = previousElement != null ? FindNodeByElement(previousElement) : null;
        // A non-null case anchor marks an insert inside that lane.
        SwitchCaseNodeViewModel caseAnchor = laneHost != null ? _nodeBySwitchCase.GetValueOrDefault(laneHost) : null;
        return (commandAnchor, caseAnchor);
    }

    /// <summary>
    /// For a case drag, true over a switch; for any other palette item, true over a group.
    /// </summary>
    public bool IsPaletteDragOverDropTarget(ScriptPaletteNodeType nodeType, double canvasX, double canvasY)
    {
        // The group hit test here passes no node to skip.
        return nodeType == ScriptPaletteNodeType.SwitchCase
            ? HitTestSwitchNode(canvasX, canvasY) != null
            : HitTestGroupNode(canvasX, canvasY) != null;
    }

    private SwitchNodeViewModel HitTestSwitchNode(double mouseX, double mouseY)
    {
        foreach (SwitchNodeViewModel node in Nodes.OfType<SwitchNodeViewModel>())
        {
            // Bounds are inclusive on every edge, and the first match in Nodes wins. A node at X
            // 100 with width 50 is hit for X from 100 to 150.
            bool hitX = (mouseX >= node.Location.X) && (mouseX <= node.Location.X + node.Size.Width);
            bool hitY = (mouseY >= node.Location.Y) && (mouseY <= node.Location.Y + node.Size.Height);
            if (hitX && hitY)
            {
                return node;
            }
        }
        return null;
    }

    private SwitchCaseNodeViewModel HitTestCaseNode(double mouseX, double mouseY)
    {
        foreach (SwitchCaseNodeViewModel node in Nodes.OfType<SwitchCaseNodeViewModel>())
        {
            bool hitX = (mouseX >= node.Location.X) && (mouseX <= node.Location.X + node.Size.Width);
            bool hitY = (mouseY >= node.Location.Y) && (mouseY <= node.Location.Y + node.Size.Height);
            if (hitX && hitY)
            {
                return node;
            }
        }
        return null;
    }

    private GroupNodeViewModel HitTestGroupNode(double mouseX, double mouseY, ScriptNodeBaseViewModel excludeNode = null)
    {
        foreach (GroupNodeViewModel node in Nodes.OfType<GroupNodeViewModel>())
        {
            // Skips the given node, usually the palette ghost.
            if (node == excludeNode)
            {
                continue;
            }
            bool hitX = (mouseX >= node.Location.X) && (mouseX <= node.Location.X + node.Size.Width);
            bool hitY = (mouseY >= node.Location.Y) && (mouseY <= node.Location.Y + node.Size.Height);
            if (hitX && hitY)
            {
                return node;
            }
        }
        return null;
    }

    private SwitchEndNodeViewModel HitTestSwitchEndNode(double mouseX, double mouseY)
    {
        foreach (SwitchEndNodeViewModel node in Nodes.OfType<SwitchEndNodeViewModel>())
        {
            bool hitX = (mouseX >= node.Location.X) && (mouseX <= node.Location.X + node.Size.Width);
            bool hitY = (mouseY >= node.Location.Y) && (mouseY <= node.Location.Y + node.Size.Height);
            if (hitX && hitY)
            {
                return node;
            }
        }
        return null;
    }

    private (ScriptNodeBaseViewModel CommandAnchor, SwitchCaseNodeViewModel CaseAnchor) ResolveDropTarget(double canvasX, double canvasY)
    {
        // A case hit returns only the case, with no element before it.
        SwitchCaseNodeViewModel hitCase = HitTestCaseNode(canvasX, canvasY);
        if (hitCase != null)
        {
            return (null, hitCase);
        }

        SwitchEndNodeViewModel hitSwitchEnd = HitTestSwitchEndNode(canvasX, canvasY);
        // A switch-end hit anchors to the owning switch.
        if (hitSwitchEnd?.SwitchEnd.OwnerSwitch != null)
        {
            // Over a switch end, the owning switch node is returned as the element anchor, with no
            // case.
            SwitchNodeViewModel owningSwitch = Nodes.OfType<SwitchNodeViewModel>().FirstOrDefault(n => n.Switch == hitSwitchEnd.SwitchEnd.OwnerSwitch);
            return (owningSwitch, null);
        }

        // Lanes are built once and reused by the local LaneOf function below.
        var caseLanes = BuildCaseLanes();
        // The null predicate excludes no lane, unlike the drag paths that skip a switch's own
        // lanes.
        SwitchCaseNodeViewModel dropLane = DragToReorderEngine.ClassifyLane<ScriptingSwitchCase>(
                    canvasX,
                    canvasY,
                    caseLanes,
                    null) is CaseLane<ScriptingSwitchCase> lane
                    ? _nodeBySwitchCase.GetValueOrDefault(lane.Key)
                    : null;
        // Assigns a node to a lane by its centre point.
        SwitchCaseNodeViewModel LaneOf(ScriptNodeBaseViewModel n) => DragToReorderEngine.ClassifyLane<ScriptingSwitchCase>(
                     n.Location.X + n.Size.Width / 2.0,
                     n.Location.Y + n.Size.Height / 2.0,
                     caseLanes,
                     null) is CaseLane<ScriptingSwitchCase> l
                     ? _nodeBySwitchCase.GetValueOrDefault(l.Key)
                     : null;

        List<ScriptNodeBaseViewModel> candidates = Nodes.Where(n => n is CommandNodeViewModel or SwitchNodeViewModel or GroupNodeViewModel).ToList();
        // Inside a lane, only nodes of the same lane whose centre lies at or left of the drop X
        // compete, and the one with the largest left X wins.
        if (dropLane != null)
        {
            // Only elements in the same lane left of the drop point compete for the anchor.
            ScriptNodeBaseViewModel laneAnchor = candidates
                .Where(n => LaneOf(n) == dropLane)
                .Where(n => n.Location.X + n.Size.Width / 2.0 <= canvasX)
                .OrderByDescending(n => n.Location.X)
                .FirstOrDefault();
            // For a drop at X 500, lane nodes at X 150 and 360 with centres 200 and 420 give the
            // node at 360. With nothing to the left the anchor is null.
            return (laneAnchor, dropLane);
        }

        // Outside any lane, only elements outside lanes left of the drop point compete for the anchor.
        ScriptNodeBaseViewModel anchor = candidates
            .Where(n => LaneOf(n) == null)
            .Where(n => n.Location.X + n.Size.Width / 2.0 <= canvasX)
            .OrderByDescending(n => n.Location.X)
            .FirstOrDefault();
        // Outside lanes the same rule applies to nodes that lie in no lane.
        return (anchor, null);
    }

    private ScriptNodeBaseViewModel FindClosestDraggableNode(double mouseX, double mouseY)
    {
        // Null when there are no command, switch or group nodes.
        ScriptNodeBaseViewModel result = null;
        double closestDistance = double.MaxValue;
        foreach (var node in Nodes)
        {
            if (node is CommandNodeViewModel or SwitchNodeViewModel or GroupNodeViewModel)
            {
                double nodeCenterX = node.Location.X + node.Size.Width / 2;
                double nodeCenterY = node.Location.Y + node.Size.Height / 2;
                // Squared distance is enough for comparing, so no square root is taken.
                double distance = (nodeCenterX - mouseX) * (nodeCenterX - mouseX) + (nodeCenterY - mouseY) * (nodeCenterY - mouseY);
                // Strictly less keeps the earlier node on ties.
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    result = node;
                }
            }
        }
        return result;
    }

    // Move the given element to the beginning of the given switch case list.
    // This also resequences all the elements, so the OrderNo is correct for all elements
    private bool MoveElementToBeginningOfCase(ScriptingElementBase element, ScriptingSwitchCase targetCase)
    {
        // An element must not move into a case of a switch nested inside it, or of its own.
        if (IsDescendantCase(targetCase, element))
        {
            return false;
        }

        // Remove element from whatever list it currently lives in
        if (!RemoveElementFromAllLists(element))
        {
            return false;
        }

        // Inserting at 0 puts the element ahead of the case's existing elements.
        targetCase.CaseElements.Insert(0, element);
        // Renumbering every list keeps OrderNo at 1..n for each one. A case [A, B] becomes [X, A,
        // B] with OrderNo 1, 2, 3.
        ResequenceAllLists();
        return true;
    }

    // Move the given element right before the given switch.
    // This also resequences all the elements, so the OrderNo is correct for all elements
    private bool MoveElementBeforeSwitch(ScriptingElementBase element, ScriptingSwitch targetSwitch)
    {
        // Don't drop onto itself or onto a switch nested inside it
        if (IsSameOrWithinSubtree(element, targetSwitch))
        {
            return false;
        }

        // Remove element from whatever list it currently lives in
        if (!RemoveElementFromAllLists(element))
        {
            return false;
        }

        // Now find the target switch's position and insert the element right before it
        var (targetList, targetIndex) = FindElementInAnyList(targetSwitch);
        // The switch is looked up after the removal, because the removal can shift its index. For
        // [X, A, S], S moves from 2 to 1 and the insert gives [A, X, S].
        if (targetList == null)
        {
            return false;
        }

        // The guards ran before the removal, so a refused move leaves the model untouched. A
        // failed lookup after removal returns false with the element already out of its list.
        targetList.Insert(targetIndex, element);
        ResequenceAllLists();
        return true;
    }

    private bool MoveElementAfterSwitch(ScriptingElementBase element, ScriptingSwitch targetSwitch)
    {
        // Don't drop onto itself or onto a switch nested inside it
        if (IsSameOrWithinSubtree(element, targetSwitch))
        {
            return false;
        }

        // Remove element from whatever list it currently lives in
        if (!RemoveElementFromAllLists(element))
        {
            return false;
        }

        // Now find the target switch's position and insert the element right after
        var (targetList, targetIndex) = FindElementInAnyList(targetSwitch);
        if (targetList == null)
        {
            return false;
        }

        // For [S, A, X], removing X leaves S at 0 and inserting at 1 gives [S, X, A].
        targetList.Insert(targetIndex + 1, element);
        ResequenceAllLists();
        return true;
    }

    /// <summary>
    /// Moves element into a target group at the tail.
    /// </summary>
    private bool MoveElementToEndOfGroup(ScriptingElementBase element, ScriptingGroup targetGroup)
    {
        // Don't drop onto itself
        if (ReferenceEquals(element, targetGroup))
        {
            return false;
        }

        // Dropping an element inside its own nested subtree would detach the branch being dragged (cycle / model corruption).
        if (GetChildElementLists(element).Any(childList => ContainsDescendant(childList, targetGroup)))
        {
            return false;
        }

        // Remove element from whatever list it currently lives in
        if (!RemoveElementFromAllLists(element))
        {
            return false;
        }

        // Appended last, so after resequencing its OrderNo equals the group's new element count.
        targetGroup.Elements.Add(element);
        ResequenceAllLists();
        return true;
    }

    private static bool ContainsDescendant(IEnumerable<ScriptingElementBase> elements, ScriptingElementBase target)
    {
        // Recurses through case and group lists to any depth.
        return elements.Any(el =>
        {
            if (ReferenceEquals(el, target))
            {
                return true;
            }
            return GetChildElementLists(el).Any(childList => ContainsDescendant(childList, target));
        });
    }

    // Finds any switch end element that overlaps the given node's bounding box.
    // The end node spans the full width of its switch, so overlap (not just point
    // or center containment) is needed for it to ever count as a drop target.
    private SwitchEndNodeViewModel FindOverlappingSwitchEnd(ScriptNodeBaseViewModel node)
    {
        foreach (SwitchEndNodeViewModel endNode in Nodes.OfType<SwitchEndNodeViewModel>())
        {
            // Strict inequalities mean boxes that only touch do not overlap. A node spanning X
            // 0..100 and an end starting at X 100 give no hit.
            bool overlapX = node.Location.X < endNode.Location.X + endNode.Size.Width &&
                            node.Location.X + node.Size.Width > endNode.Location.X;
            bool overlapY = node.Location.Y < endNode.Location.Y + endNode.Size.Height &&
                            node.Location.Y + node.Size.Height > endNode.Location.Y;
            if (overlapX && overlapY)
            {
                return endNode;
            }
        }
        return null;
    }

    private SwitchCaseNodeViewModel FindOverlappingCaseNode(ScriptNodeBaseViewModel node)
    {
        foreach (SwitchCaseNodeViewModel caseNode in Nodes.OfType<SwitchCaseNodeViewModel>())
        {
            bool overlapX = node.Location.X < caseNode.Location.X + caseNode.Size.Width &&
                            node.Location.X + node.Size.Width > caseNode.Location.X;
            bool overlapY = node.Location.Y < caseNode.Location.Y + caseNode.Size.Height &&
                            node.Location.Y + node.Size.Height > caseNode.Location.Y;
            if (overlapX && overlapY)
            {
                return caseNode;
            }
        }
        return null;
    }

    private SwitchNodeViewModel FindOverlappingSwitchNode(ScriptNodeBaseViewModel node)
    {
        foreach (SwitchNodeViewModel switchNode in Nodes.OfType<SwitchNodeViewModel>())
        {
            bool overlapX = node.Location.X < switchNode.Location.X + switchNode.Size.Width &&
                            node.Location.X + node.Size.Width > switchNode.Location.X;
            bool overlapY = node.Location.Y < switchNode.Location.Y + switchNode.Size.Height &&
                            node.Location.Y + node.Size.Height > switchNode.Location.Y;
            if (overlapX && overlapY)
            {
                return switchNode;
            }
        }
        return null;
    }

    private GroupNodeViewModel FindOverlappingGroupNode(ScriptNodeBaseViewModel node)
    {
        foreach (GroupNodeViewModel groupNode in Nodes.OfType<GroupNodeViewModel>())
        {
            // A group never overlaps itself.
            if (groupNode == node)
            {
                continue;
            }
            bool overlapX = node.Location.X < groupNode.Location.X + groupNode.Size.Width &&
                            node.Location.X + node.Size.Width > groupNode.Location.X;
            bool overlapY = node.Location.Y < groupNode.Location.Y + groupNode.Size.Height &&
                            node.Location.Y + node.Size.Height > groupNode.Location.Y;
            if (overlapX && overlapY)
            {
                return groupNode;
            }
        }
        return null;
    }

    // Whether any case of the switch or of a switch nested inside it is the given case.
    private static bool IsDescendantCase(ScriptingSwitchCase caseObj, ScriptingElementBase root)
    {
        // Descends through groups as well as switches. A group holding switch S contains S's
        // cases, while a command root yields false.
        Stack<ScriptingElementBase> toVisit = new Stack<ScriptingElementBase>();
        toVisit.Push(root);
        while (toVisit.Count > 0)
        {
            ScriptingElementBase current = toVisit.Pop();
            // The root switch's own cases count too.
            if (current is ScriptingSwitch currentSwitch && currentSwitch.AllCases.Any(c => ReferenceEquals(c, caseObj)))
            {
                return true;
            }
            foreach (List<ScriptingElementBase> childList in GetChildElementLists(current))
            {
                foreach (ScriptingElementBase child in childList)
                {
                    toVisit.Push(child);
                }
            }
        }
        return false;
    }

    private static ScriptingElementBase NodeToElement(ScriptNodeBaseViewModel node)
    {
        // Case and switch end nodes, and a null node, map to null.
        return node switch
        {
            CommandNodeViewModel commandNode => commandNode.Command,
            SwitchNodeViewModel switchNode => switchNode.Switch,
            GroupNodeViewModel groupNode => groupNode.Group,
            _ => null,
        };
    }

    // Replaces the target list with the desired order and renumbers OrderNo; returns whether anything changed.
    private static bool ApplyElementList(IList<ScriptingElementBase> target, List<ScriptingElementBase> desired)
    {
        // Same elements in the same order: only OrderNo is checked. Target [A, B] numbered 1, 3 is
        // renumbered to 1, 2 and reports a change.
        if (target.Count == desired.Count && target.Select((e, i) => ReferenceEquals(e, desired[i])).All(x => x))
        {
            // Already numbered 1..n, so nothing changed.
            if (target.Select((e, i) => e.OrderNo == i + 1).All(x => x))
            {
                return false;
            }
            for (int i = 0; i < target.Count; i++)
            {
                target[i].OrderNo = i + 1;
            }
            return true;
        }
        // Cleared and refilled rather than replaced, so the model keeps the same list instance.
        target.Clear();
        foreach (ScriptingElementBase element in desired)
        {
            target.Add(element);
        }
        for (int i = 0; i < target.Count; i++)
        {
            target[i].OrderNo = i + 1;
        }
        return true;
    }

    // Finds which list contains the element, and at what index.
    // Searches through all nested element lists to find nested elements.
    private (IList<ScriptingElementBase> List, int Index) FindElementInAnyList(ScriptingElementBase element)
    {
        // Check the top-level list first
        for (int i = 0; i < _lastElements.Count; i++)
        {
            // Needs _lastElements set. The top-level list is searched before nested lists, so a
            // direct child is found without walking any subtree.
            if (ReferenceEquals(_lastElements[i], element))
            {
                return ((IList<ScriptingElementBase>)_lastElements, i);
            }
        }

        // Then search inside nested lists
        return FindInNestedCaseLists(element, _lastElements);
    }

    // The child element lists of an element: the case lists of a switch or the element list of a group.
    internal static IEnumerable<List<ScriptingElementBase>> GetChildElementLists(ScriptingElementBase element)
    {
        // Returns the model's own List instances, so callers that insert, remove or renumber
        // change the model. Commands have no child lists.
        switch (element)
        {
            case ScriptingSwitch sw:
                foreach (ScriptingSwitchCase c in sw.AllCases)
                {
                    yield return c.CaseElements;
                }
                yield break;
            case ScriptingGroup g:
                yield return g.Elements;
                yield break;
        }
    }

    // Iteratively searches nested element lists for the element.
    private static (IList<ScriptingElementBase> List, int Index) FindInNestedCaseLists(ScriptingElementBase element, IEnumerable<ScriptingElementBase> elements)
    {
        // The explicit stack avoids recursion. Both switch case lists and group element lists are
        // searched, because GetChildElementLists yields both.
        Stack<IEnumerable<ScriptingElementBase>> toVisit = new Stack<IEnumerable<ScriptingElementBase>>();
        toVisit.Push(elements);
        while (toVisit.Count > 0)
        {
            foreach (ScriptingElementBase current in toVisit.Pop())
            {
                foreach (List<ScriptingElementBase> childList in GetChildElementLists(current))
                {
                    for (int i = 0; i < childList.Count; i++)
                    {
                        if (ReferenceEquals(childList[i], element))
                        {
                            // Returns the nested model list itself, so the caller can insert
                            // relative to the index.
                            return (childList, i);
                        }
                    }
                    toVisit.Push(childList);
                }
            }
        }
        return (null, -1);
    }

    // Removes the element from whatever list contains it (top-level or nested).
    private bool RemoveElementFromAllLists(ScriptingElementBase element)
    {
        // Top-level
        for (int i = 0; i < _lastElements.Count; i++)
        {
            // Only the first occurrence is removed.
            if (ReferenceEquals(_lastElements[i], element))
            {
                _lastElements.RemoveAt(i);
                return true;
            }
        }
        // Nested lists
        return RemoveFromNestedCases(element, _lastElements);
    }

    // Removes the element from nested element lists.
    private static bool RemoveFromNestedCases(ScriptingElementBase element, IEnumerable<ScriptingElementBase> elements)
    {
        // Depth-first through nested lists; it stops at the first removal.
        foreach (var current in elements)
        {
            foreach (var childList in GetChildElementLists(current))
            {
                for (int i = 0; i < childList.Count; i++)
                {
                    if (ReferenceEquals(childList[i], element))
                    {
                        childList.RemoveAt(i);
                        return true;
                    }
                }
                // Descends into this child list only when its direct entries did not match.
                if (RemoveFromNestedCases(element, childList))
                {
                    return true;
                }
            }
        }
        return false;
    }

    // Resequences OrderNo for all lists, including nested ones.
    private void ResequenceAllLists()
    {
        // Numbering is 1-based and restarts in each list.
        for (int i = 0; i < _lastElements.Count; i++)
        {
            _lastElements[i].OrderNo = i + 1;
        }
        ResequenceNestedCases(_lastElements);
    }

    // Resequences OrderNo in every nested element list.
    private static void ResequenceNestedCases(IEnumerable<ScriptingElementBase> elements)
    {
        // Recursion follows the nesting depth of switches and groups.
        foreach (var current in elements)
        {
            foreach (var childList in GetChildElementLists(current))
            {
                for (int i = 0; i < childList.Count; i++)
                {
                    childList[i].OrderNo = i + 1;
                }
                ResequenceNestedCases(childList);
            }
        }
    }

    public void BuildGraph(IList<ScriptingElementBase> elements)
    {
        // The scope stack is kept, so a group that is still on the stack stays shown after a new
        // root is set.
        _rootElements = elements;
        RebuildCurrentScope();
    }

    // The script's root element list; the active scope is either this list or the element list of the current group.
    private IList<ScriptingElementBase> _rootElements = null;

    private void RebuildCurrentScope()
    {
        // The innermost entered group's elements, or the root list at top level.
        _lastElements = ActiveScope?.Elements ?? _rootElements;
        _layoutEngine.ViewportHeight = _canvasHeight;
        // Sizes are harvested before the old nodes are cleared, so their measurements seed the
        // layout of the new nodes for the same elements.
        var sizeHints = HarvestSizeHints();

        foreach (ScriptNodeBaseViewModel node in Nodes)
        {
            // Old nodes are unsubscribed so they cannot trigger reflow or selection updates after
            // removal.
            node.PropertyChanged -= OnNodePropertyChanged;
            node.RenameCommitted -= OnNodeRenameCommitted;
        }
        _nodeByElement.Clear();
        _nodeBySwitchCase.Clear();
        _switchEndBySwitch.Clear();
        Nodes.Clear();
        Connections.Clear();
        // SelectedNodes still holds the old nodes at this point; the setter unflags them and
        // empties the collection. With nothing selected it returns without notifying.
        SelectedNode = null;

        // An empty or missing scope leaves the canvas empty.
        if (_lastElements == null || _lastElements.Count == 0)
        {
            return;
        }

        // Sorted by OrderNo into a copy; the model list keeps its own order.
        var active = _lastElements.OrderBy(e => e.OrderNo).ToList();
        LayoutResult layout = _layoutEngine.ComputeLayout(active, sizeHints);
        BuildFlow(active, layout, null);
    }

    // Collects the measured node sizes for the layout engine; null when none are known yet.
    private NodeSizeHints HarvestSizeHints()
    {
        Dictionary<ScriptingElementBase, Size> elements = [];
        Dictionary<ScriptingSwitchCase, Size> cases = [];
        Dictionary<ScriptingSwitch, Size> switchEnds = [];
        foreach (ScriptNodeBaseViewModel node in Nodes)
        {
            // A width of 1 or less counts as unmeasured.
            if (node.Size.Width <= 1)
            {
                continue;
            }
            switch (node)
            {
                case CommandNodeViewModel cn:
                    elements[cn.Command] = node.Size;
                    break;
                case SwitchNodeViewModel sn:
                    elements[sn.Switch] = node.Size;
                    break;
                case GroupNodeViewModel gn:
                    elements[gn.Group] = node.Size;
                    break;
                case SwitchCaseNodeViewModel cn:
                    cases[cn.Case] = node.Size;
                    break;
                case SwitchEndNodeViewModel en when en.SwitchEnd.OwnerSwitch != null:
                    switchEnds[en.SwitchEnd.OwnerSwitch] = node.Size;
                    break;
            }
        }
        var hints = new NodeSizeHints { ElementSizes = elements, CaseSizes = cases, SwitchEndSizes = switchEnds };
        // Null when nothing has been measured, as on the very first build.
        return hints.HasAny ? hints : null;
    }

    // Materializes a flat element list via an explicit frame stack, so deeply nested switches never overflow the thread stack; returns the output connector of the last element laid out.
    private ScriptConnectorViewModel BuildFlow(IList<ScriptingElementBase> elements, LayoutResult layout, ScriptConnectorViewModel initialOutput)
    {
        // A List is already an IReadOnlyList and is used directly; other lists are copied. For [A,
        // S(c1: [B], default: [])] the walk wires A → S, S → c1 → B → end input 0, and S → default
        // → end input 1, and returns the end's output.
        FlowListFrame root = new() { Elements = elements as IReadOnlyList<ScriptingElementBase> ?? [.. elements], Index = 0, Output = initialOutput, Depth = 1, LaneContext = null };
        Stack<FlowListFrame> stack = new();
        stack.Push(root);
        bool depthLimitWarned = false;
        while (stack.Count > 0)
        {
            FlowListFrame frame = stack.Peek();
            // A finished frame that belongs to a lane hands its last output to FinishLane, which
            // wires it into the switch end and starts the next lane.
            if (frame.Index >= frame.Elements.Count)
            {
                stack.Pop();
                SwitchLaneContext finishedLane = frame.LaneContext;
                if (finishedLane != null)
                {
                    FinishLane(finishedLane, frame.Output, layout, stack);
                }
                continue;
            }
            ScriptingElementBase element = frame.Elements[frame.Index];
            // Advanced before the element is processed, so a lane frame pushed for a switch
            // resumes this frame after the switch.
            frame.Index++;
            switch (element)
            {
                case ScriptingCommand command:
                    frame.Output = CreateCommandNode(command, layout, frame.Output);
                    break;
                case ScriptingGroup group:
                    frame.Output = CreateGroupNode(group, layout, frame.Output);
                    break;
                case ScriptingSwitch sw:
                    // A switch leaves frame.Output untouched here; PushNextLane sets it to the end
                    // node's output after the last lane.
                    CreateSwitchBlock(sw, layout, frame, stack, ref depthLimitWarned);
                    break;
            }
        }
        // The root frame's last output, or initialOutput when the list was empty.
        return root.Output;
    }

    // Drop target found under the cursor or the dragged node.
    private sealed class SpecialDropTarget
    {
        public SwitchCaseNodeViewModel CaseHit;
        public SwitchEndNodeViewModel SwitchEndHit;
        public SwitchNodeViewModel SwitchHit;
        public GroupNodeViewModel GroupHit;

        /// <summary>
        /// True when any of the four targets is set.
        /// </summary>
        public bool Any => CaseHit != null || SwitchEndHit != null || SwitchHit != null || GroupHit != null;
    }

    /// <summary>
    /// One list being walked by BuildFlow: its next element, the output connector the next element
    /// attaches to, and its nesting depth.
    /// </summary>
    private sealed class FlowListFrame
    {
        public IReadOnlyList<ScriptingElementBase> Elements;
        public int Index;
        public ScriptConnectorViewModel Output;
        public int Depth;
        /// <summary>
        /// Set only for lane frames; null for the root list.
        /// </summary>
        public SwitchLaneContext LaneContext;
    }

    // Connector wiring state of a switch block while its case lanes are built one after another.
    private sealed class SwitchLaneContext
    {
        public SwitchNodeViewModel SwitchNode;
        public SwitchEndNodeViewModel SwitchEndNode;
        public IReadOnlyList<ScriptingSwitchCase> Cases;
        /// <summary>
        /// Index of the lane being built, also the switch output and end input index it wires to.
        /// </summary>
        public int CaseIndex;
        /// <summary>
        /// The frame holding the switch, which receives the end node's output once every lane is
        /// done.
        /// </summary>
        public FlowListFrame ParentFrame;
        public bool DepthExceeded;
    }

    // Creates the switch node and starts its case lanes; past the depth limit the lanes are left empty and a warning is logged once.
    private void CreateSwitchBlock(ScriptingSwitch sw, LayoutResult layout, FlowListFrame parentFrame, Stack<FlowListFrame> stack, ref bool depthLimitWarned)
    {
        // The layout must hold positions for the switch, its end and each case; the indexers throw
        // for a missing key.
        SwitchNodeViewModel switchNode = new(sw)
        {
            Location = layout.ElementPositions[sw]
        };
        AddNode(switchNode);
        if (parentFrame.Output != null)
        {
            Connections.Add(new ScriptConnectionViewModel(parentFrame.Output, switchNode.Input));
        }

        // Cases are copied once so lane indexes stay stable while the lanes are built.
        List<ScriptingSwitchCase> cases = sw.AllCases.ToList();
        int laneCount = cases.Count;
        // Built now, but added only after every lane, so it follows the lane nodes in Nodes.
        SwitchEndNodeViewModel switchEndNode = new(new ScriptingSwitchEnd(sw), laneCount)
        {
            Location = layout.SwitchEndPositions[sw]
        };

        // A switch in a frame of depth 100 is past the limit: 100 + 1 > 100.
        bool depthExceeded = parentFrame.Depth + 1 > MaxNestingDepth;
        // depthLimitWarned is shared through the ref across one BuildFlow run, so one run logs at
        // most once.
        if (depthExceeded && !depthLimitWarned)
        {
            depthLimitWarned = true;
            Log.Warning(
                "Scripting graph encountered a switch nested past the {MaxNestingDepth}-level depth limit; " +
                "nested elements beyond that depth are not rendered in the editor.",
                MaxNestingDepth);
        }

        SwitchLaneContext context = new()
        {
            SwitchNode = switchNode,
            SwitchEndNode = switchEndNode,
            Cases = cases,
            CaseIndex = 0,
            ParentFrame = parentFrame,
            DepthExceeded = depthExceeded
        };

        PushNextLane(context, layout, stack);
    }

    // Adds the next case node and queues its element list, or adds the switch end once every case is placed.
    private void PushNextLane(SwitchLaneContext ctx, LayoutResult layout, Stack<FlowListFrame> stack)
    {
        // All lanes done: the end node joins the graph and becomes the parent list's output.
        if (ctx.CaseIndex >= ctx.Cases.Count)
        {
            AddNode(ctx.SwitchEndNode);
            ctx.ParentFrame.Output = ctx.SwitchEndNode.Output;
            return;
        }

        ScriptingSwitchCase scriptingCase = ctx.Cases[ctx.CaseIndex];
        // The last case in AllCases is marked as the default case.
        bool isDefault = ctx.CaseIndex == ctx.Cases.Count - 1;
        SwitchCaseNodeViewModel caseNode = new(scriptingCase, ctx.SwitchNode.Switch, isDefault)
        {
            Location = layout.CasePositions[scriptingCase]
        };
        AddNode(caseNode);
        // Switch output i feeds case i.
        Connections.Add(new ScriptConnectionViewModel(ctx.SwitchNode.Outputs[ctx.CaseIndex], caseNode.Input));

        // Past the limit, the case node is wired straight to its end input and its elements are
        // not rendered.
        if (ctx.DepthExceeded)
        {
            FinishLane(ctx, caseNode.Output, layout, stack);
            return;
        }

        // Lane elements are ordered by OrderNo, and the lane frame starts from the case node's
        // output.
        FlowListFrame laneFrame = new()
        {
            Elements = [.. scriptingCase.CaseElements.OrderBy(e => e.OrderNo)],
            Index = 0,
            Output = caseNode.Output,
            Depth = ctx.ParentFrame.Depth + 1,
            LaneContext = ctx
        };
        stack.Push(laneFrame);
    }

    private void FinishLane(SwitchLaneContext ctx, ScriptConnectorViewModel laneOutput, LayoutResult layout, Stack<FlowListFrame> stack)
    {
        // Wires the lane's last output into the end input with the same index, then moves on.
        Connections.Add(new ScriptConnectionViewModel(laneOutput, ctx.SwitchEndNode.Inputs[ctx.CaseIndex]));
        ctx.CaseIndex++;
        PushNextLane(ctx, layout, stack);
    }

    // Creates a group node at its layout position and wires it to the previous output.
    private ScriptConnectorViewModel CreateGroupNode(ScriptingGroup group, LayoutResult layout, ScriptConnectorViewModel previousOutput)
    {
        GroupNodeViewModel groupNode = new(group)
        {
            Location = layout.ElementPositions[group],
        };
        AddNode(groupNode);
        if (previousOutput != null)
        {
            Connections.Add(new ScriptConnectionViewModel(previousOutput, groupNode.Input));
        }
        // A group's own elements are not rendered here; entering the group shows them.
        return groupNode.Output;
    }

    private ScriptConnectorViewModel CreateCommandNode(ScriptingCommand command, LayoutResult layout, ScriptConnectorViewModel previousOutput)
    {
        CommandNodeViewModel commandNode = new(command)
        {
            Location = layout.ElementPositions[command]
        };
        AddNode(commandNode);
        if (previousOutput != null)
        {
            Connections.Add(new ScriptConnectionViewModel(previousOutput, commandNode.Input));
        }
        return commandNode.Output;
    }

    private void AddNode(ScriptNodeBaseViewModel node)
    {
        // Every node is subscribed for size and selection changes and rename commits;
        // UnregisterNode and the rebuild undo this.
        node.PropertyChanged += OnNodePropertyChanged;
        node.RenameCommitted += OnNodeRenameCommitted;
        switch (node)
        {
            case CommandNodeViewModel commandNode:
                _nodeByElement[commandNode.Command] = commandNode;
                break;
            case SwitchNodeViewModel switchNode:
                _nodeByElement[switchNode.Switch] = switchNode;
                break;
            case GroupNodeViewModel groupNode:
                _nodeByElement[groupNode.Group] = groupNode;
                break;
            case SwitchCaseNodeViewModel caseNode:
                _nodeBySwitchCase[caseNode.Case] = caseNode;
                break;
            case SwitchEndNodeViewModel endNode:
                // Keyed by owning switch, so a later end node for the same switch replaces the
                // earlier entry.
                _switchEndBySwitch[endNode.SwitchEnd.OwnerSwitch] = endNode;
                break;
        }
        Nodes.Add(node);
    }

    /// <summary>
    /// The rendered view model for the given domain element, or <c>null</c> if the element is not part of the current graph.
    /// </summary>
    public ScriptNodeBaseViewModel FindNodeByElement(ScriptingElementBase element)
    {
        if (element == null)
        {
            return null;
        }

        // Null for elements outside the current scope.
        _nodeByElement.TryGetValue(element, out var node);
        return node;
    }

    public SwitchCaseNodeViewModel FindNodeBySwitchCase(ScriptingSwitchCase switchCase)
    {
        if (switchCase == null)
        {
            return null;
        }

        _nodeBySwitchCase.TryGetValue(switchCase, out var node);
        return node;
    }

    public SwitchEndNodeViewModel FindSwitchEndBySwitch(ScriptingSwitch sw)
    {
        if (sw == null)
        {
            return null;
        }

        _switchEndBySwitch.TryGetValue(sw, out var node);
        return node;
    }

    /// <summary>
    /// Clears every node's transient execution state (executing/success/failure) so the canvas returns to its neutral state.
    /// </summary>
    public void ClearExecutionState()
    {
        foreach (ScriptNodeBaseViewModel node in Nodes)
        {
            // Runs over the current nodes only; nodes created by a later rebuild start fresh.
            node.IsExecuting = false;
            node.Successful = false;
            node.Failed = false;
        }
    }

    /// <summary>
    /// Reflow waits during a commit, a node drag, or either palette preview, so it does not fight
    /// the preview positions.
    /// </summary>
    private bool IsReflowSuspended => IsGraphBusy || DraggedNode != null || _paletteGhostNode != null || _casePreviewGhostCase != null;

    // Node size changes re-apply the layout unless a commit, drag or palette preview is in progress.
    private void OnNodeSizeChanged()
    {
        if (IsReflowSuspended)
        {
            return;
        }
        SnapToComputedLayout();
    }

    private void OnNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Size changes are handled before the selection guard, so reflow still runs while the
        // selection is being rewritten.
        if (e.PropertyName == nameof(ScriptNodeBaseViewModel.Size))
        {
            OnNodeSizeChanged();
            return;
        }
        if (_updatingSelection)
        {
            return;
        }
        if (e.PropertyName != nameof(ScriptNodeBaseViewModel.IsSelected))
        {
            return;
        }
        if (sender is not ScriptNodeBaseViewModel node)
        {
            return;
        }
        if (node.IsSelected)
        {
            // The Contains check keeps a repeated IsSelected change from adding the node twice.
            if (!SelectedNodes.Contains(node))
            {
                SelectedNodes.Add(node);
            }
        }
        else
        {
            SelectedNodes.Remove(node);
        }
        // Runs after each node's own toggle, so flags and derived properties follow clicks made in
        // the view.
        NotifySelectionChanged();
    }

    private void OnNodeRenameCommitted(object sender, EventArgs e)
    {
        // The sender is dropped; listeners learn only that a rename was committed.
        NodeRenamed?.Invoke(this, EventArgs.Empty);
    }

    private RelayCommand<ScriptNodeBaseViewModel> _renameSelectedNodeCommand;

    public ICommand RenameSelectedNodeCommand =>
        _renameSelectedNodeCommand ??= new RelayCommand<ScriptNodeBaseViewModel>(
            node =>
            {
                if (node != null)
                {
                    SelectedNode = node;
                }
                var target = node ?? SelectedNode;
                if (target == null)
                {
                    return;
                }
                // Any other node still renaming is committed first, so at most one rename is open.
                foreach (var other in Nodes)
                {
                    if (!ReferenceEquals(other, target) && other.IsRenaming)
                    {
                        other.CommitRename();
                    }
                }
                target.BeginRename();
            },
            node =>
            {
                // Read-only graphs and nodes whose CanRename is false cannot start a rename.
                if (IsReadOnly)
                {
                    return false;
                }
                var target = node ?? SelectedNode;
                return target != null && target.CanRename;
            });

    private RelayCommand<ScriptNodeBaseViewModel> _commitRenameCommand;

    public ICommand CommitRenameCommand =>
        _commitRenameCommand ??= new RelayCommand<ScriptNodeBaseViewModel>(node =>
        {
            // Falls back to the selection when no node is passed; with neither, nothing happens.
            var target = node ?? SelectedNode;
            if (target == null)
            {
                return;
            }
            target.CommitRename();
        });

    private RelayCommand<ScriptNodeBaseViewModel> _cancelRenameCommand;

    public ICommand CancelRenameCommand =>
        _cancelRenameCommand ??= new RelayCommand<ScriptNodeBaseViewModel>(node =>
        {
            // Same fallback as commit: the parameter, else the single selected node.
            var target = node ?? SelectedNode;
            if (target == null)
            {
                return;
            }
            target.CancelRename();
        });
}
