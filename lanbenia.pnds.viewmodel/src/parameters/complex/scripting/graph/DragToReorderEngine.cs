using System;
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

/// <summary>
/// A node rectangle as the drag-to-reorder engine sees it.
///
/// <para>
/// The caller passes the dragged node separately so the projected mouse position is
/// used for it instead of its own geometry.
/// </para>
/// </summary>
public sealed class NodePlacement<TNode>
{
	/// <summary>The node representation.</summary>
	public TNode Key { get; init; } = default!;

	/// <summary>Top-left X in layout space, in pixels.</summary>
	public double X { get; init; }

	/// <summary>Top-left Y in layout space, in pixels.</summary>
	public double Y { get; init; }

	/// <summary>Measured width in pixels.</summary>
	public double Width { get; init; }

	/// <summary>Horizontal center, derived from <see cref="X"/> and <see cref="Width"/>.</summary>
	public double CenterX => X + (Width / 2.0);
}

/// <summary>
/// A horizontal band a node can belong to: a switch-case branch lane.
///
/// <para>
/// <see cref="MinX"/> / <see cref="MaxX"/> are the lane's horizontal span; a node belongs
/// to the lane when its X falls inside that span. <see cref="Y"/> is the lane's row, used to
/// pick the closest row when a horizontal band spans several stacked case lanes.
/// </para>
/// </summary>
public sealed class CaseLane<TLane>
{
	/// <summary>The lane representation.</summary>
	public TLane Key { get; init; } = default!;

	/// <summary>Row Y in layout space, in pixels.</summary>
	public double Y { get; init; }

	/// <summary>Minimum X of the lane's horizontal band (left edge).</summary>
	public double MinX { get; init; }

	/// <summary>Maximum X of the lane's horizontal band (right edge).</summary>
	public double MaxX { get; init; }
}

/// <summary>
/// Input to <see cref="DragToReorderEngine.Compute"/>: the rendered branch nodes, the
/// visible case lanes, the dragged node, and the mouse position.
/// </summary>
public sealed class DragReorderContext<TNode, TLane>
{
	/// <summary>Every branch node on screen, with its position/width.</summary>
	public IReadOnlyList<NodePlacement<TNode>>? Nodes { get; init; }

	/// <summary>Every case lane on screen; empty for a single-container view.</summary>
	public IReadOnlyList<CaseLane<TLane>>? Lanes { get; init; }

	/// <summary>
	/// Whether a node is excluded from a given lane. Defaults to "never excluded" so
	/// callers without switch-case state get plain horizontal-band classification.
	/// </summary>
	public Func<TNode, TLane, bool>? IsExcluded { get; init; }

	/// <summary>The node being dragged, or <c>default</c> when none.</summary>
	public TNode? DraggedNode { get; init; }

	/// <summary>
	/// Whether <see cref="DraggedNode"/> is populated. <c>TNode</c> is unconstrained, so
	/// we track presence explicitly instead of comparing against <c>default(TNode)</c>.
	/// </summary>
	public bool HasDraggedNode { get; init; }

	/// <summary>The mouse X position, which becomes the dragged node's center X.</summary>
	public double MouseX { get; init; }

	/// <summary>
	/// The mouse Y position. Only matters for placing the dragged node in a case lane — a
	/// node whose X lies inside multiple stacked lanes is assigned to the one whose
	/// row is closest to this Y.
	/// </summary>
	public double MouseY { get; init; }
}

/// <summary>
/// Output of <see cref="DragToReorderEngine.Compute"/>: the new display order for the
/// top-level node list and for each case lane's internal children, in visual (display) space.
/// </summary>
public sealed class DragReorderResult<TNode, TLane>
{
	/// <summary>Top-level nodes (not inside any case lane), in visual order.</summary>
	public IReadOnlyList<TNode> TopLevelOrder { get; }

	/// <summary>Per case lane: the lane's internal children, in visual order.</summary>
	public IReadOnlyDictionary<TLane, IReadOnlyList<TNode>> LaneOrders { get; }

	internal DragReorderResult(IReadOnlyList<TNode> topLevel, IReadOnlyDictionary<TLane, IReadOnlyList<TNode>> lanes)
	{
		TopLevelOrder = topLevel;
		LaneOrders = lanes;
	}
}

/// <summary>
/// Pure bookkeeping for drag-to-reorder: given node rectangles, optional case lanes and
/// the dragged position, decide the new visual order of top-level nodes and of each case
/// lane's internal children.
///
/// <list type="number">
///   <item><b>Classification (case-aware path only).</b> A node whose X lies inside a
///         lane's horizontal band is assigned to that lane's reorder list; among several
///         matching lanes the narrowest is tried first and the one whose row is closest
///         to the node's Y wins. Nodes in no lane go to the top-level list. Without any
///         lanes every node is top-level.</item>
///   <item><b>Sort by effective X.</b> Each list is sorted by the node's effective center
///         X — its real center for non-dragged nodes, the mouse position for
///         the dragged node — producing the new visual order.</item>
/// </list>
///
/// <para>
/// Kept UI-framework-agnostic: it takes plain geometry, not view-model instances.
/// </para>
/// </summary>
public static class DragToReorderEngine
{
	/// <summary>
	/// Compute the new visual order of the top-level list and of each case lane's
	/// internal children, given node rectangles, the dragged node, and the mouse
	/// position. <paramref name="context"/>.<see cref="DragReorderContext{TNode, TLane}.Lanes"/>
	/// may be empty (single-container screen).
	/// </summary>
	public static DragReorderResult<TNode, TLane> Compute<TNode, TLane>(DragReorderContext<TNode, TLane> context)
	{
		// Null inputs are treated as empty. No nodes gives empty orders, and no lanes takes the
		// single-container path.
		var nodes = context.Nodes ?? Array.Empty<NodePlacement<TNode>>();
		var lanes = context.Lanes ?? Array.Empty<CaseLane<TLane>>();
		var isExcluded = context.IsExcluded ?? ((_, _) => false);

		// With zero lanes the result is top-level only and LaneOrders is an empty dictionary.
		if (lanes.Count == 0)
		{
			// Single-container path: everything is top-level.
			return TopLevelOnly<TNode, TLane>(
				nodes,
				context.HasDraggedNode,
				context.DraggedNode,
				context.MouseX);
		}

		return CaseAware(
			nodes,
			lanes,
			isExcluded,
			context.HasDraggedNode,
			context.DraggedNode,
			context.MouseX,
			context.MouseY);
	}

	/// <summary>
	/// Determine which case lane (if any) contains a given X, preferring the one whose
	/// row (<see cref="CaseLane{TLane}.Y"/>) is closest to <paramref name="y"/>
	/// when several stacked lanes share the same horizontal band.
	/// </summary>
	public static CaseLane<TLane>? ClassifyLane<TLane>(double x, double y, IReadOnlyList<CaseLane<TLane>> lanes, Func<TLane, bool>? isExcluded = null)
	{
		lanes ??= Array.Empty<CaseLane<TLane>>();
		isExcluded ??= _ => false;

		// Innermost-first: visit the smallest band first, then keep the row whose Y is
		// strictly closest.
		CaseLane<TLane>? closest = null;
		var closestDist = double.MaxValue;
		// Sorting by band width (MaxX - MinX) makes the narrowest lane the first candidate. With
		// the strict "<" below, an equally close wider lane never replaces it. For example, with
		// two rows both 10 px from y, the inner band wins.
		foreach (var lane in lanes.OrderBy(l => l.MaxX - l.MinX))
		{
			// Both edges are inclusive, so an X exactly on MinX or MaxX belongs to the lane.
			if (x < lane.MinX || x > lane.MaxX)
			{
				continue;
			}
			if (isExcluded(lane.Key))
			{
				continue;
			}
			var dist = Math.Abs(y - lane.Y);
			// The comparison is strict, so on a tie the lane visited first is kept. closestDist
			// starts at double.MaxValue, so any finite distance beats it.
			if (dist < closestDist)
			{
				closestDist = dist;
				closest = lane;
			}
		}

		// This is null when no lane contains x or every containing lane is excluded. The caller
		// treats null as top-level.
		return closest;
	}

	/// <summary>Single-container path: sort every node by effective X into the top-level list.</summary>
	private static DragReorderResult<TNode, TLane> TopLevelOnly<TNode, TLane>(
		IReadOnlyList<NodePlacement<TNode>> nodes,
		bool hasDraggedNode,
		TNode? draggedNode,
		double mouseX)
	{
		// LINQ OrderBy is stable, so nodes with equal effective X keep their input order.
		var topLevelOrder = nodes
			.OrderBy(n => EffectiveX(n, IsDragged(n, hasDraggedNode, draggedNode), mouseX))
			.Select(n => n.Key)
			.ToList();

		return new DragReorderResult<TNode, TLane>(topLevelOrder, new Dictionary<TLane, IReadOnlyList<TNode>>());
	}

	/// <summary>
	/// Case-aware path. Each node is placed in (at most) one case lane — the one chosen by
	/// <see cref="ClassifyLane{TLane}"/> for the node's effective position, skipping lanes
	/// excluded for that node — and otherwise goes to the top-level list.
	/// </summary>
	private static DragReorderResult<TNode, TLane> CaseAware<TNode, TLane>(
		IReadOnlyList<NodePlacement<TNode>> nodes,
		IReadOnlyList<CaseLane<TLane>> lanes,
		Func<TNode, TLane, bool> isExcluded,
		bool hasDraggedNode,
		TNode? draggedNode,
		double mouseX,
		double mouseY)
	{
		var topLevelItems = new List<(TNode Node, double Sort)>();
		// Each lane object gets its own bucket, keyed by reference rather than by lane key, so
		// ClassifyLane's result can index it directly. Every lane starts with an empty list.
		var laneItems = lanes.ToDictionary(l => l, _ => new List<(TNode Node, double Sort)>());

		foreach (var node in nodes)
		{
			// Without a dragged node, every node uses its own geometry and the result is just a
			// sort by center X.
			var isDragged = IsDragged(node, hasDraggedNode, draggedNode);
			var effectiveX = EffectiveX(node, isDragged, mouseX);
			// A non-dragged node is measured by its top Y, not its vertical center, when picking
			// the closest lane row.
			var effectiveY = EffectiveY(node, isDragged, mouseY);
			// Exclusion is checked per node, so a lane excluded for this node is skipped. The
			// search can then fall through to a wider band or to the top-level list.
			var matched = ClassifyLane(effectiveX, effectiveY, lanes, laneKey => isExcluded(node.Key, laneKey));

			if (matched is null)
			{
				topLevelItems.Add((node.Key, effectiveX));
			}
			else
			{
				laneItems[matched].Add((node.Key, effectiveX));
			}
		}

		var topLevelOrder = topLevelItems.OrderBy(t => t.Sort).Select(t => t.Node).ToList();

		// Several lane objects can share one key, for example the same case drawn as stacked
		// bands. Their buckets are merged here and then sorted, so each key gets a single order. A
		// key whose lanes matched nothing still maps to an empty list.
		var laneOrders = laneItems
			.GroupBy(kvp => kvp.Key.Key)
			.ToDictionary(
				g => g.Key,
				g => (IReadOnlyList<TNode>)g.SelectMany(kvp => kvp.Value).OrderBy(t => t.Sort).Select(t => t.Node).ToList());

		return new DragReorderResult<TNode, TLane>(topLevelOrder, laneOrders);
	}

	/// <summary>
	/// Presence comes from the flag, not a default(TNode) comparison, so a dragged node equal to
	/// default is still recognised.
	/// </summary>
	private static bool IsDragged<TNode>(NodePlacement<TNode> node, bool hasDraggedNode, TNode? draggedNode)
	{
		if (!hasDraggedNode)
		{
			return false;
		}

		var comparer = EqualityComparer<TNode>.Default;
		// Default equality is used, so with value-equal keys every equal node takes the mouse
		// position.
		return comparer.Equals(node.Key, draggedNode);
	}

	/// <summary>
	/// The dragged node's center is taken as the mouse X, regardless of its width.
	/// </summary>
	private static double EffectiveX<TNode>(NodePlacement<TNode> node, bool isDragged, double mouseX)
		=> isDragged ? mouseX : node.CenterX;

	/// <summary>
	/// A node's effective vertical position for lane matching: its top Y for non-dragged
	/// nodes, and the mouse Y for the dragged node.
	/// </summary>
	private static double EffectiveY<TNode>(NodePlacement<TNode> node, bool isDragged, double mouseY)
		=> isDragged ? mouseY : node.Y;
}
