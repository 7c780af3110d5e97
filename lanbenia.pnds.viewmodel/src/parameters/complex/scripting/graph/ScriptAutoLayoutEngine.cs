/*
 * Assigns canvas positions to script elements, switch cases and switch end markers, and returns
 * them in a LayoutResult. ComputeLayout runs three passes in a fixed order. PopulateSpanCache
 * measures every nested switch from the innermost outward. LayoutFlow then walks the element lists
 * with an explicit stack, placing nodes left to right and stacking a switch's cases vertically.
 * CenterOnYAxis finally shifts everything toward the viewport's vertical middle. Node sizes come
 * from optional NodeSizeHints and fall back to the fixed dimension properties; per-call
 * dictionaries make sure each case is sorted and measured only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph
{
    /// <summary>
    /// Computes visual layout positions for a list of <see cref="ScriptingElementBase"/> elements.
    /// The result is purely visual; persisted containment stays in the domain lists untouched.
    /// Layout rules:
    /// <list type="bullet">
    ///   <item>Linear elements flow left-to-right with <see cref="HorizontalGap"/> between them.</item>
    ///   <item>A <see cref="ScriptingSwitch"/> places its cases (branches) vertically,
    ///     stacked with <see cref="VerticalGap"/>; its end element sits right of the longest case lane.
    ///     The cursor advances past the end element so following elements cannot overlap
    ///     the inner case content.</item>
    /// </list>
    /// </summary>
    public sealed class ScriptAutoLayoutEngine
    {
        /// <summary>
        /// Fallback width used whenever hints give no usable width for an element, case or switch
        /// end; it also sets how far each node pushes the horizontal cursor.
        /// </summary>
        public double NodeWidth { get; set; } = 200;
        /// <summary>
        /// Fallback height. It is the minimum height reserved for every case lane, and
        /// CenterOnYAxis uses it as the floor for the bottom-edge estimate.
        /// </summary>
        public double NodeHeight { get; set; } = 60;
        public double HorizontalGap { get; set; } = 80;
        public double VerticalGap { get; set; } = 60;
        /// <summary>
        /// Amount a node is raised above its row when it has a non-blank user representation, so a
        /// header line drawn above it stays inside the row's space.
        /// </summary>
        public double HeaderLineHeight { get; set; } = 18;

        /// <summary>
        /// When greater than zero, after layout the whole graph is shifted vertically
        /// so its vertical extent is centered around <c>ViewportHeight / 2</c>.
        /// This makes the initial canvas view show the leftmost part vertically centered.
        /// Set this from the View's <c>SizeChanged</c> event before computing layout.
        /// </summary>
        public double ViewportHeight { get; set; }

        /// <summary>
        /// Computes layout. When <paramref name="hints"/> is provided, it overrides the fixed
        /// dimensions for width-aware vertical lane math.
        /// </summary>
        public LayoutResult ComputeLayout(
            IList<ScriptingElementBase> elements,
            NodeSizeHints? hints = null,
            IReadOnlyDictionary<ScriptingSwitchCase, IReadOnlyList<ScriptingElementBase>>? caseElementOrderOverrides = null)
        {
            // All caches are created per call, so sizes or orderings from an earlier layout never
            // leak into this one.
            ArgumentNullException.ThrowIfNull(elements);

            LayoutResult result = new LayoutResult();
            Dictionary<ScriptingSwitch, double> spanCache = new Dictionary<ScriptingSwitch, double>();
            Dictionary<ScriptingSwitchCase, IList<ScriptingElementBase>> orderedCasesCache = new Dictionary<ScriptingSwitchCase, IList<ScriptingElementBase>>();
            Dictionary<ScriptingSwitchCase, double> caseSpanCache = new Dictionary<ScriptingSwitchCase, double>();
            // Must run before LayoutFlow: ComputeFlowVerticalSpan reads spanCache with the
            // indexer, which throws KeyNotFoundException for a switch that was never measured.
            PopulateSpanCache(elements, hints, spanCache, orderedCasesCache, caseElementOrderOverrides, caseSpanCache);
            double cursorX = 0;
            // The root flow starts at x = 0, y = 0. cursorX comes back as the x just past the last
            // top-level node, including its trailing gap.
            LayoutFlow(elements, ref cursorX, 0, result, hints, spanCache, orderedCasesCache, caseElementOrderOverrides, caseSpanCache);

            // Centering runs last because it needs the full set of placed Y values.
            CenterOnYAxis(result, hints);

            return result;
        }

        /// <summary>
        /// A hinted dimension is used only if it is greater than 1; zero, negative or unmeasured
        /// sizes fall back. For example, a hinted Width of 0 yields NodeWidth (200), while 150
        /// yields 150.
        /// </summary>
        private static double LookupSize<TKey>(TKey key, IReadOnlyDictionary<TKey, Size>? dict, Func<Size, double> dim, double fallback)
        {
            if (dict is not null && dict.TryGetValue(key, out Size size))
            {
                double d = dim(size);
                if (d > 1) return d;
            }
            return fallback;
        }

        private double WidthOf(ScriptingElementBase el, NodeSizeHints? hints) =>
            LookupSize(el, hints?.ElementSizes, s => s.Width, NodeWidth);

        private double HeightOf(ScriptingElementBase el, NodeSizeHints? hints) =>
            LookupSize(el, hints?.ElementSizes, s => s.Height, NodeHeight);

        private double WidthOfCase(ScriptingSwitchCase c, NodeSizeHints? hints) =>
            LookupSize(c, hints?.CaseSizes, s => s.Width, NodeWidth);

        private double HeightOfCase(ScriptingSwitchCase c, NodeSizeHints? hints) =>
            LookupSize(c, hints?.CaseSizes, s => s.Height, NodeHeight);

        private double WidthOfSwitchEnd(ScriptingSwitch sw, NodeSizeHints? hints) =>
            LookupSize(sw, hints?.SwitchEndSizes, s => s.Width, NodeWidth);

        private double HeightOfSwitchEnd(ScriptingSwitch sw, NodeSizeHints? hints) =>
            LookupSize(sw, hints?.SwitchEndSizes, s => s.Height, NodeHeight);

        /// <summary>
        /// With UserRepresentation "Start" and HeaderLineHeight 18, a node on row BaseY = 120 gets
        /// Y = 102. Blank text gets no offset.
        /// </summary>
        private double HeaderOffset(ScriptingElementBase element)
        {
            return string.IsNullOrWhiteSpace(element.UserRepresentation)
                ? 0
                : HeaderLineHeight;
        }

        private double HeaderOffsetForSwitchEnd(ScriptingSwitch sw)
        {
            return string.IsNullOrWhiteSpace(sw.EndUserRepresentation)
                ? 0
                : HeaderLineHeight;
        }

        /// <summary>Returns explicit override ordering when present; otherwise <see cref="ScriptingElementBase.OrderNo"/>.</summary>
        private static IList<ScriptingElementBase> OrderedCaseElements(
            ScriptingSwitchCase caseObj,
            IReadOnlyDictionary<ScriptingSwitchCase, IReadOnlyList<ScriptingElementBase>>? overrides)
        {
            // An override list is copied as given, so its order wins and its entries are not
            // null-filtered here; ComputeFlowVerticalSpan skips nulls, and LayoutFlow passes over
            // them without placing anything.
            if (overrides is not null && overrides.TryGetValue(caseObj, out var custom))
                return custom.ToList();
            // The default path drops null entries and sorts by OrderNo; OrderBy is stable, so
            // equal OrderNo values keep their list order.
            return caseObj.CaseElements.Where(e => e is not null).OrderBy(e => e.OrderNo).ToList();
        }

        private static IList<ScriptingElementBase> GetOrderedCaseElements(
            ScriptingSwitchCase caseObj,
            IReadOnlyDictionary<ScriptingSwitchCase, IReadOnlyList<ScriptingElementBase>>? overrides,
            Dictionary<ScriptingSwitchCase, IList<ScriptingElementBase>> cache)
        {
            // Caching per case means PopulateSpanCache and LayoutFlow see the same list instance,
            // so a case is measured with exactly the order in which it is later laid out.
            if (!cache.TryGetValue(caseObj, out var ordered))
            {
                ordered = OrderedCaseElements(caseObj, overrides);
                cache[caseObj] = ordered;
            }
            return ordered;
        }

        private double GetCaseSpan(
            ScriptingSwitchCase caseObj,
            NodeSizeHints? hints,
            Dictionary<ScriptingSwitch, double> spanCache,
            Dictionary<ScriptingSwitchCase, IList<ScriptingElementBase>> orderedCache,
            IReadOnlyDictionary<ScriptingSwitchCase, IReadOnlyList<ScriptingElementBase>>? caseElementOrderOverrides,
            Dictionary<ScriptingSwitchCase, double> caseSpanCache)
        {
            // The first call for a case, normally from PopulateSpanCache, computes the span; the
            // switch pass in LayoutFlow then reuses it.
            if (!caseSpanCache.TryGetValue(caseObj, out var span))
            {
                span = ComputeFlowVerticalSpan(GetOrderedCaseElements(caseObj, caseElementOrderOverrides, orderedCache), hints, spanCache);
                caseSpanCache[caseObj] = span;
            }
            return span;
        }

        /// <summary>
        /// Iteratively lays out a linear element list and all nested switch branches so that
        /// deep switch-in-switch chains cannot exhaust the call stack.
        /// </summary>
        private void LayoutFlow(
            IList<ScriptingElementBase> elements,
            ref double cursorX,
            double baseY,
            LayoutResult result,
            NodeSizeHints? hints,
            Dictionary<ScriptingSwitch, double> spanCache,
            Dictionary<ScriptingSwitchCase, IList<ScriptingElementBase>> orderedCache,
            IReadOnlyDictionary<ScriptingSwitchCase, IReadOnlyList<ScriptingElementBase>>? caseElementOrderOverrides,
            Dictionary<ScriptingSwitchCase, double> caseSpanCache)
        {
            // Each frame is one horizontal lane: the root list or a single case's elements. A case
            // frame links to the SwitchLayoutState shared by all cases of its switch.
            Stack<ListFrame> stack = new Stack<ListFrame>();
            stack.Push(new ListFrame
            {
                Elements = elements,
                Index = 0,
                CursorX = cursorX,
                BaseY = baseY,
                OwningSwitch = null,
            });

            while (stack.Count > 0)
            {
                // ListFrame is a class, so edits made through Peek change the frame on the stack;
                // as a struct, every cursor and index update would be lost.
                ListFrame frame = stack.Peek();
                if (frame.Index >= frame.Elements.Count)
                {
                    stack.Pop();
                    // Finishing the root lane hands its cursor back to the caller through the ref
                    // parameter.
                    if (frame.OwningSwitch is null)
                    {
                        cursorX = frame.CursorX;
                    }
                    else
                    {
                        SwitchLayoutState switchState = frame.OwningSwitch;
                        // Lane cursors include the trailing gap after their last node, so the
                        // widest lane's cursor is where the end marker goes.
                        switchState.MaxLaneEndX = Math.Max(switchState.MaxLaneEndX, frame.CursorX);
                        switchState.NextCaseIndex++;
                        if (switchState.NextCaseIndex < switchState.AllCases.Count)
                        {
                            ScriptingSwitchCase nextCase = switchState.AllCases[switchState.NextCaseIndex];
                            // Every lane begins right of its case node: CaseStartX + case width +
                            // gap. With CaseStartX 280, width 200 and gap 80, lane elements start
                            // at 560.
                            double nextCaseStartX = switchState.CaseStartX + WidthOfCase(nextCase, hints) + HorizontalGap;
                            stack.Push(new ListFrame
                            {
                                Elements = GetOrderedCaseElements(nextCase, caseElementOrderOverrides, orderedCache),
                                Index = 0,
                                CursorX = nextCaseStartX,
                                BaseY = switchState.CaseTopY[switchState.NextCaseIndex],
                                OwningSwitch = switchState,
                            });
                        }
                        else
                        {
                            // The end marker sits on the switch's own row, at the far edge of the
                            // widest lane, raised by its header offset just like ordinary nodes.
                            result.SwitchEndPositions[switchState.Switch] = new Point(
                                switchState.MaxLaneEndX,
                                switchState.BaseY - HeaderOffsetForSwitchEnd(switchState.Switch));
                            double switchEndCursor = switchState.MaxLaneEndX + WidthOfSwitchEnd(switchState.Switch, hints) + HorizontalGap;
                            // The frame below is the lane that contains the switch. Its Index was
                            // left on the switch while the cases ran, so it advances only now. Its
                            // cursor is replaced by the position after the end marker, so
                            // following nodes cannot overlap the case lanes.
                            ListFrame parent = stack.Peek();
                            parent.CursorX = switchEndCursor;
                            parent.Index++;
                        }
                    }
                    continue;
                }

                ScriptingElementBase el = frame.Elements[frame.Index];
                // Commands and groups are plain nodes: one position, then the cursor moves by
                // width plus gap. Widths 200 and 120 with gap 80 give X = 0, then 280, with the
                // cursor ending at 480.
                if (el is ScriptingCommand || el is ScriptingGroup)
                {
                    double headerOffset = HeaderOffset(el);
                    result.ElementPositions[el] = new Point(frame.CursorX, frame.BaseY - headerOffset);
                    frame.CursorX += WidthOf(el, hints) + HorizontalGap;
                    frame.Index++;
                }
                else if (el is ScriptingSwitch sw)
                {
                    result.ElementPositions[sw] = new Point(frame.CursorX, frame.BaseY - HeaderOffset(sw));
                    // After this the cursor points at the column where the case nodes are drawn.
                    frame.CursorX += WidthOf(sw, hints) + HorizontalGap;

                    List<ScriptingSwitchCase> allCases = sw.AllCases.ToList();

                    // A case row is as tall as its case node or its lane content, whichever is
                    // larger, so nested switches get their full stacked height.
                    List<double> caseHeights = allCases
                        .Select(c => Math.Max(HeightOfCase(c, hints), GetCaseSpan(c, hints, spanCache, orderedCache, caseElementOrderOverrides, caseSpanCache)))
                        .ToList();

                    double[] caseTopY = new double[allCases.Count];
                    // Cases stack downward from the switch's row. With heights 60 and 120 and a 60
                    // gap, tops are 0 and 120 for BaseY 0.
                    double currentY = frame.BaseY;
                    for (int i = 0; i < allCases.Count; ++i)
                    {
                        caseTopY[i] = currentY;
                        currentY += caseHeights[i] + VerticalGap;
                    }

                    // All case nodes are placed at once, in one column; only their lanes are
                    // walked frame by frame.
                    for (int i = 0; i < allCases.Count; ++i)
                    {
                        ScriptingSwitchCase c = allCases[i];
                        result.CasePositions[c] = new Point(frame.CursorX, caseTopY[i]);
                    }

                    SwitchLayoutState newState = new SwitchLayoutState
                    {
                        Switch = sw,
                        AllCases = allCases,
                        CaseTopY = caseTopY,
                        CaseStartX = frame.CursorX,
                        MaxLaneEndX = frame.CursorX,
                        BaseY = frame.BaseY,
                        NextCaseIndex = 0,
                    };

                    // Only the first case is pushed here. The others are pushed one at a time as
                    // each lane finishes, which keeps the whole tree walk free of recursion.
                    ScriptingSwitchCase firstCase = allCases[0];
                    double firstCaseStartX = newState.CaseStartX + WidthOfCase(firstCase, hints) + HorizontalGap;
                    stack.Push(new ListFrame
                    {
                        Elements = GetOrderedCaseElements(firstCase, caseElementOrderOverrides, orderedCache),
                        Index = 0,
                        CursorX = firstCaseStartX,
                        BaseY = caseTopY[0],
                        OwningSwitch = newState,
                    });
                }
                else
                {
                    // Any other element type gets no position and does not move the cursor.
                    frame.Index++;
                }
            }
        }

        /// <summary>
        /// Pre-populates the span cache for all switches reachable in the graph using an
        /// iterative traversal. This avoids recursion when populating the cache
        /// and keeps all cache entries valid before <see cref="ComputeFlowVerticalSpan"/> runs.
        /// </summary>
        private void PopulateSpanCache(
            IList<ScriptingElementBase> elements, NodeSizeHints? hints,
            Dictionary<ScriptingSwitch, double> spanCache,
            Dictionary<ScriptingSwitchCase, IList<ScriptingElementBase>> orderedCache,
            IReadOnlyDictionary<ScriptingSwitchCase, IReadOnlyList<ScriptingElementBase>>? caseElementOrderOverrides,
            Dictionary<ScriptingSwitchCase, double> caseSpanCache)
        {
            // Phase 1: discover all switches in the graph
            List<ScriptingSwitch> allSwitches = new List<ScriptingSwitch>();
            // Discovery is depth-first. A switch is added only when popped, and its nested
            // switches are found only then, so every parent appears in allSwitches before its
            // children.
            Stack<ScriptingSwitch> toExplore = new Stack<ScriptingSwitch>();
            foreach (ScriptingElementBase el in elements)
            {
                if (el is ScriptingSwitch sw) toExplore.Push(sw);
            }
            while (toExplore.Count > 0)
            {
                ScriptingSwitch sw = toExplore.Pop();
                allSwitches.Add(sw);
                foreach (ScriptingSwitchCase c in sw.AllCases)
                {
                    foreach (ScriptingElementBase child in GetOrderedCaseElements(c, caseElementOrderOverrides, orderedCache))
                    {
                        if (child is ScriptingSwitch childSwitch)
                            toExplore.Push(childSwitch);
                    }
                }
            }

            // Phase 2: compute span in reverse order (children before parents)
            for (int rev = allSwitches.Count - 1; rev >= 0; rev--)
            {
                ScriptingSwitch sw = allSwitches[rev];
                List<ScriptingSwitchCase> cases = sw.AllCases.ToList();
                double total = 0;
                for (int i = 0; i < cases.Count; i++)
                {
                    ScriptingSwitchCase c = cases[i];
                    var caseH = HeightOfCase(c, hints);
                    var caseSpan = GetCaseSpan(c, hints, spanCache, orderedCache, caseElementOrderOverrides, caseSpanCache);
                    // Total is the sum of row heights plus a gap between rows, matching the
                    // stacking in LayoutFlow. With case heights 60, case spans 0 and 120, and gap
                    // 60: 60 + 60 + 120 = 240.
                    total += Math.Max(caseH, caseSpan);
                    if (i < cases.Count - 1) total += VerticalGap;
                }
                spanCache[sw] = total;
            }
        }

        private sealed class ListFrame
        {
            /// <summary>
            /// Elements of the lane being walked, as ordered by GetOrderedCaseElements or the
            /// caller's root list.
            /// </summary>
            public IList<ScriptingElementBase> Elements = null!;
            /// <summary>
            /// Position of the next element to place; it stays on a switch until all of that
            /// switch's cases are done.
            /// </summary>
            public int Index;
            public double CursorX;
            public double BaseY;
            /// <summary>
            /// Null for the root lane; otherwise the switch whose case this lane belongs to.
            /// </summary>
            public SwitchLayoutState? OwningSwitch;
        }

        private sealed class SwitchLayoutState
        {
            public ScriptingSwitch Switch = null!;
            public List<ScriptingSwitchCase> AllCases = null!;
            /// <summary>
            /// Top Y of each case row, indexed like AllCases, computed before any lane is walked.
            /// </summary>
            public double[] CaseTopY = null!;
            public double CaseStartX;
            /// <summary>
            /// Running maximum of lane end cursors; it decides the X of the switch end marker.
            /// </summary>
            public double MaxLaneEndX;
            public double BaseY;
            /// <summary>
            /// Index of the case whose lane is currently on the stack.
            /// </summary>
            public int NextCaseIndex;
        }

        /// <summary>
        /// Computes the vertical extent (height of the tallest element) that a flow
        /// of ordered elements occupies, given the effective node heights via <paramref name="hints"/>.
        /// Used by the parent switch to reserve vertical space for branches with multiple elements
        /// without flattening them inside the lane.
        /// </summary>
        private double ComputeFlowVerticalSpan(IList<ScriptingElementBase> elements, NodeSizeHints? hints,
            Dictionary<ScriptingSwitch, double> spanCache)
        {
            // Elements in a lane sit side by side, so the span is the tallest element rather than
            // a sum. An empty lane gives 0, and the case node's own height then applies.
            double span = 0;
            foreach (ScriptingElementBase el in elements)
            {
                if (el is null) continue;
                double elHeight;
                if (el is ScriptingSwitch childSwitch)
                {
                    double ownH = HeightOf(childSwitch, hints);
                    double childSpan = spanCache[childSwitch];
                    double endH = HeightOfSwitchEnd(childSwitch, hints);
                    // A nested switch counts as the tallest of its own node, its stacked cases and
                    // its end marker.
                    elHeight = Math.Max(ownH, Math.Max(childSpan, endH));
                }
                else
                {
                    elHeight = HeightOf(el, hints);
                }
                span = Math.Max(span, elHeight);
            }
            return span;
        }

        /// <summary>
        /// Shifts all node positions vertically so that the graph's vertical extent is centered
        /// around the viewport's vertical center. Only applies when <see cref="ViewportHeight"/> > 0.
        /// </summary>
        private void CenterOnYAxis(LayoutResult result, NodeSizeHints? hints)
        {
            if (ViewportHeight <= 0) return;

            // Node positions are top edges, so the highest top gives the upper bound directly.
            List<double> yPositions = result.ElementPositions.Values.Select(p => p.Y)
                .Concat(result.CasePositions.Values.Select(p => p.Y))
                .Concat(result.SwitchEndPositions.Values.Select(p => p.Y))
                .ToList();

            if (yPositions.Count == 0) return;

            // Use effective max node height from hints (max over per-node stack heights) for accurate vertical bounds.
            var maxNodeHeight = NodeHeight;
            // The bottom is estimated with the tallest hinted height of any node, using the same
            // more-than-1 rule as LookupSize, not the height of the lowest node itself.
            if (hints is not null && hints.ElementSizes?.Count > 0)
                maxNodeHeight = Math.Max(maxNodeHeight, hints.ElementSizes.Values.Max(s => s.Height > 1 ? s.Height : NodeHeight));
            if (hints is not null && hints.CaseSizes?.Count > 0)
                maxNodeHeight = Math.Max(maxNodeHeight, hints.CaseSizes.Values.Max(s => s.Height > 1 ? s.Height : NodeHeight));
            if (hints is not null && hints.SwitchEndSizes?.Count > 0)
                maxNodeHeight = Math.Max(maxNodeHeight, hints.SwitchEndSizes.Values.Max(s => s.Height > 1 ? s.Height : NodeHeight));

            double minY = yPositions.Min();
            double maxY = yPositions.Max() + maxNodeHeight;
            // With ViewportHeight 600, minY 0, largest top 180 and maxNodeHeight 60, the center is
            // 120, the target is 300 and every Y moves down by 180.
            double graphCenterY = (minY + maxY) / 2;
            double targetCenterY = ViewportHeight / 2;
            double delta = targetCenterY - graphCenterY;

            if (Math.Abs(delta) < 0.001) return; // nothing to shift

            // Keys are copied to a list first, and each position is rebuilt with only Y changed
            // because Point values are stored by value.
            foreach (ScriptingElementBase el in result.ElementPositions.Keys.ToList())
                result.ElementPositions[el] = new Point(result.ElementPositions[el].X, result.ElementPositions[el].Y + delta);

            foreach (ScriptingSwitchCase c in result.CasePositions.Keys.ToList())
                result.CasePositions[c] = new Point(result.CasePositions[c].X, result.CasePositions[c].Y + delta);

            foreach (ScriptingSwitch sw in result.SwitchEndPositions.Keys.ToList())
                result.SwitchEndPositions[sw] = new Point(result.SwitchEndPositions[sw].X, result.SwitchEndPositions[sw].Y + delta);
        }
    }
}
