using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Linq;

using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.Properties;

namespace lanbenia.pnds.model.persistance.tree.data
{
    /// <summary>
    /// A grouping element of the scripting tree (colloquially a "folder" or "sub-category"). Groups nest
    /// arbitrarily deeply and carry no semantics of their own other than being a container: the script
    /// engine just iterates their children.
    /// </summary>
    public class ScriptingGroup : ScriptingElementBase
    {
        /// <summary>
        /// Never null: the setter swaps a null assignment, such as one from a deserializer, for an
        /// empty list, so walkers can enumerate without null checks.
        /// </summary>
        private List<ScriptingElementBase> _elements = new();
        public List<ScriptingElementBase> Elements
        {
            // Lenient: tolerate a null list by quietly substituting an empty one.
            get => _elements;
            set => _elements = value ?? new List<ScriptingElementBase>();
        }

        public ScriptingGroup()
        {
            // Each subclass fixes its own ElementType so code holding the base type can tell the
            // kinds apart.
            ElementType = ScriptingElementType.Group;
        }

        [JsonIgnore]
        public override string TypeLabel => Resources.ScriptingGroup_TypeLabel_Group;

        /// <summary>Counts the (distinct) <see cref="ScriptingCommand"/>s and <see cref="ScriptingSwitch"/>s reachable within this group, descending through nested
        /// groups and switches and each case's body. Recomputed on access.</summary>
        [JsonIgnore]
        public override string Representation
        {
            get
            {
                (int commands, int switches) = CountCommandsAndSwitches(Elements);
                // The counts come from a full walk of the subtree on every read. For example, a
                // group with two commands and a switch whose single case holds one command reports
                // 3 commands and 1 switch.
                return string.Format(Resources.ScriptingGroup_Representation_Format, commands, switches);
            }
        }

        [JsonIgnore]
        public string ContentSummary
        {
            get
            {
                (int commands, int switches) = CountCommandsAndSwitches(Elements);
                // This gives the same counts as Representation, formatted with a different
                // resource string.
                return string.Format(Resources.ScriptingGroup_ContentSummary_Format, commands, switches);
            }
        }

        // Iterative descent (an explicit stack rather than recursion) so a deeply nested group/switch tree can't exhaust the call stack.
        // Each distinct element instance is visited at most once (reference identity), so shared or cyclic references don't inflate the walk.
        private static (int commands, int switches) CountCommandsAndSwitches(IEnumerable<ScriptingElementBase> elements)
        {
            int commandCount = 0;
            int switchCount = 0;
            Stack<ScriptingElementBase> pending = new();
            // Distinct instances that compare equal through Equals are still counted separately,
            // because only reference identity decides repeats.
            HashSet<ScriptingElementBase> visited = new(ReferenceEqualityComparer.Instance);
            foreach (var child in elements)
            {
                // Only the children are pushed, so this group is never counted itself. Nested
                // groups add nothing to either count, only their contents do.
                pending.Push(child);
            }

            while (pending.Count > 0)
            {
                ScriptingElementBase element = pending.Pop();
                // A repeated instance is skipped before it is counted or expanded, which keeps the
                // walk finite even when the tree contains a cycle.
                if (!visited.Add(element))
                {
                    continue;
                }

                switch (element)
                {
                    case ScriptingCommand:
                        commandCount++;
                        break;
                    case ScriptingSwitch scriptingSwitch:
                        switchCount++;
                        // AllCases ends with DefaultCase, so commands inside the default body are
                        // counted too.
                        foreach (var switchCase in scriptingSwitch.AllCases)
                        {
                            foreach (var caseElement in switchCase.CaseElements)
                            {
                                pending.Push(caseElement);
                            }
                        }
                        break;
                    case ScriptingGroup scriptingGroup:
                        foreach (var nested in scriptingGroup.Elements)
                        {
                            pending.Push(nested);
                        }
                        break;
                }
            }

            return (commandCount, switchCount);
        }

        /// <summary>
        /// The deep copy goes through the shared base helper, while CreateShallowCopy below
        /// supplies this node without its children.
        /// </summary>
        public override ScriptingElementBase Duplicate(int orderNo) => ScriptingElementBase.DuplicateSubtree(this, orderNo);

        /// <summary>
        /// Children are left out here, so the copy starts with an empty Elements list.
        /// </summary>
        protected override ScriptingElementBase CreateShallowCopy(int orderNo) => new ScriptingGroup
        {
            OrderNo = orderNo,
            UserRepresentation = UserRepresentation,
        };

        /// <summary>
        /// Siblings are ordered by OrderNo alone, and other must be non-null.
        /// </summary>
        public override int CompareTo(ScriptingElementBase? other) => this.OrderNo.CompareTo(other!.OrderNo);
    }

    /// <summary>
    /// A switch (conditional) element: evaluates <see cref="Variable"/> against each case's
    /// <see cref="ScriptingSwitchCase.CaseValue"/> in order and runs the matching case's children, else the
    /// mandatory <see cref="DefaultCase"/> (which may carry an empty body; switch/case is single/break
    /// semantics, not fall-through). <see cref="Cases"/> holds the evaluated cases only (the 0-100 range)
    /// while <see cref="DefaultCase"/> stays a dedicated slot, so case-count limits never account for it.
    /// </summary>
    public class ScriptingSwitch : ScriptingElementBase
    {
        private List<ScriptingSwitchCase> _cases = new();
        /// <summary>
        /// A default case exists from construction, so a switch always has a default slot even if
        /// one is never assigned.
        /// </summary>
        private ScriptingSwitchCase _defaultCase = new();

        /// <summary>
        /// Maximum count of case elements in a switches <see cref="ScriptingSwitch.Cases" />
        /// </summary>
        public const int MaxCases = 100;

        public string Variable { get; set; } = string.Empty;
        public List<ScriptingSwitchCase> Cases
        {
            // Lenient, same rationale as ScriptingGroup.Elements.
            get => _cases;
            set => _cases = value ?? new List<ScriptingSwitchCase>();
        }

        public string EndUserRepresentation { get; set; } = string.Empty;
        public ScriptingSwitchCase DefaultCase
        {
            // Lenient, same rationale as ScriptingGroup.Elements.
            get => _defaultCase;
            set => _defaultCase = value ?? new ScriptingSwitchCase();
        }

        /// <summary>
        /// Each read builds a fresh list with Cases first and DefaultCase last, so adding to or
        /// removing from the result does not change the switch.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ScriptingSwitchCase> AllCases
        {
            get
            {
                // Combines Cases and the default case into one enumerable.
                List<ScriptingSwitchCase> list = new();
                list.AddRange(Cases);
                list.Add(DefaultCase);
                return list;
            }
        }

        [JsonIgnore]
        public override string TypeLabel => Resources.ScriptingSwitch_TypeLabel_Switch;

        [JsonIgnore]
        public override string Representation => string.Format(Resources.ScriptingSwitch_Representation_Switch, Variable);

        public ScriptingSwitch()
        {
            ElementType = ScriptingElementType.Switch;
        }

        /// <summary>
        /// Replaces the current element (also known as <b>"this"</b>) with copy of the element
        /// <paramref name="scriptingSwitch"/> (deeper copies deep copy of child elements).
        /// </summary>
        public bool StoreSwitch(ScriptingSwitch? scriptingSwitch)
        {
            if (scriptingSwitch == null)
            {
                return false;
            }

            // OrderNo is copied as well, so this switch takes over the source's position among its
            // siblings.
            Variable = scriptingSwitch.Variable;
            OrderNo = scriptingSwitch.OrderNo;
            UserRepresentation = scriptingSwitch.UserRepresentation;
            EndUserRepresentation = scriptingSwitch.EndUserRepresentation;

            // Clearing first means the existing cases are dropped before the source's contents are
            // filled in.
            Cases.Clear();
            ScriptingElementBase.PopulateFrom(scriptingSwitch, this);

            return true;
        }

        public override ScriptingElementBase Duplicate(int orderNo) => ScriptingElementBase.DuplicateSubtree(this, orderNo);

        protected override ScriptingElementBase CreateShallowCopy(int orderNo) => new ScriptingSwitch
        {
            OrderNo = orderNo,
            Variable = Variable,
            UserRepresentation = UserRepresentation,
            EndUserRepresentation = EndUserRepresentation,
        };

        public override int CompareTo(ScriptingElementBase? other) => this.OrderNo.CompareTo(other!.OrderNo);
    }

    /// <summary>
    /// A single case of a <see cref="ScriptingSwitch"/>, plus the mandatory default case (see
    /// <see cref="ScriptingSwitch.DefaultCase"/>, which carries no value and may carry an empty body;
    /// switch/case is single/break semantics, not fall-through).
    /// </summary>
    public class ScriptingSwitchCase
    {
        public int CaseOrderNo { get; set; }
        public string CaseSign { get; set; } = string.Empty;
        public string CaseValue { get; set; } = string.Empty;
        public List<ScriptingElementBase> CaseElements
        {
            // Lenient, same rationale as ScriptingGroup.Elements.
            get => _caseElements;
            set => _caseElements = value ?? new List<ScriptingElementBase>();
        }

        public string UserRepresentation { get; set; } = string.Empty;
        private List<ScriptingElementBase> _caseElements = new();

        public ScriptingSwitchCase()
        {
        }

        [JsonIgnore]
        public string Representation
        {
            get
            {
                // A blank CaseSign is the only test for the default label, so a regular case with
                // an empty sign also displays as the default.
                if (!string.IsNullOrWhiteSpace(CaseSign))
                {
                    return string.Format(Resources.ScriptingSwitchCase_Representation_CaseValue, CaseSign, CaseValue);
                }

                return Resources.ScriptingSwitchCase_Representation_Default;
            }
        }

        /// <summary>
        /// Replaces the current case (also known as <b>"this"</b>) with a copy of the case
        /// <paramref name="scriptingSwitchCase"/> (the child elements too).
        /// </summary>
        public bool StoreCase(ScriptingSwitchCase? scriptingSwitchCase)
        {
            if (scriptingSwitchCase == null)
            {
                return false;
            }

            CaseOrderNo = scriptingSwitchCase.CaseOrderNo;
            CaseSign = scriptingSwitchCase.CaseSign;
            CaseValue = scriptingSwitchCase.CaseValue;
            UserRepresentation = scriptingSwitchCase.UserRepresentation;

            // Clearing first means the existing children are dropped before the source's children
            // are filled in.
            CaseElements.Clear();
            ScriptingElementBase.PopulateFrom(scriptingSwitchCase, this);

            return true;
        }

        /// <summary>Deep copies this case (its case/default metadata plus children) as a new independent <see cref="ScriptingSwitchCase"/>.</summary>
        public ScriptingSwitchCase CloneCase()
        {
            // The metadata is copied first and the children are filled in afterwards, so the copy
            // shares no list with this case.
            ScriptingSwitchCase copy = CreateShallowCopy();
            ScriptingElementBase.PopulateFrom(this, copy);
            return copy;
        }

        internal ScriptingSwitchCase CreateShallowCopy() => new()
        {
            CaseOrderNo = CaseOrderNo,
            CaseSign = CaseSign,
            CaseValue = CaseValue,
            UserRepresentation = UserRepresentation,
        };
    }

    /// <summary>
    /// This is a marker for the end of a switch in the displayed tree; it keeps no state of its own
    /// and mirrors its owner.
    /// </summary>
    public class ScriptingSwitchEnd : ScriptingElementBase
    {
        [JsonIgnore]
        public ScriptingSwitch OwnerSwitch { get; }

        [JsonIgnore] public override string TypeLabel => Resources.ScriptingSwitchEnd_TypeLabel_SwitchEnd;

        [JsonIgnore] public override string Representation => Resources.ScriptingSwitchEnd_Representation_SwitchEnd;

        // Forwards to the owner switch's EndUserRepresentation so the UI can follow changes to the owning switch's representation.
        [JsonIgnore]
        public override string UserRepresentation
        {
            // Writes go through to the owner, so editing this marker changes the switch's
            // EndUserRepresentation.
            get => OwnerSwitch.EndUserRepresentation;
            set => OwnerSwitch.EndUserRepresentation = value;
        }

        public ScriptingSwitchEnd(ScriptingSwitch ownerSwitch)
        {
            OwnerSwitch = ownerSwitch ?? throw new ArgumentNullException(nameof(ownerSwitch));
            ElementType = ScriptingElementType.Switch;
            // The owner's OrderNo is taken only once, at construction; later changes to the owner
            // are not followed.
            OrderNo = ownerSwitch.OrderNo;
        }

        /// <summary>
        /// This marker cannot be copied, so any code that duplicates a tree must leave it out.
        /// </summary>
        public override ScriptingElementBase Duplicate(int orderNo) => throw new NotSupportedException("ScriptingSwitchEnd is auto-generated and cannot be duplicated.");

        protected override ScriptingElementBase CreateShallowCopy(int orderNo) => throw new NotSupportedException("ScriptingSwitchEnd is auto-generated and cannot be duplicated.");

    }

    /// <summary>
    /// Check of a script tree's order numbers: within every container (the top level, each group, and each switch's default and per-case bodies) the
    /// order numbers must start with 1 and be without any gap or duplicate. <see cref="FindOrderNoProblems"/> reports all broken containers in one pass.
    /// </summary>
    public static class ScriptOrderValidator
    {
        /// <summary>Nesting levels the problem scan descends; containers nested deeper are not inspected.</summary>
        private const int MaxScanDepth = 100;

        /// <summary>
        /// Returns one localized problem description per container (the top level, each group, and each switch's default and per-case bodies) whose order numbers
        /// (direct children only) are not the contiguous set 1..count. Empty when the whole tree is contiguous. Nesting descent is capped at
        /// <see cref="MaxScanDepth"/> levels, so only the problems within are reported. Composite children are descended into so nested groups/switches
        /// are covered.
        /// </summary>
        public static IReadOnlyList<string> FindOrderNoProblems(IEnumerable<ScriptingElementBase>? topLevelElements)
        {
            List<string> problems = new();
            if (topLevelElements == null)
            {
                return problems;
            }

            // Pre-order walk done with an explicit stack instead of recursion. Children are pushed in descending order number
            // so they are popped in ascending order.
            List<ScriptingElementBase> level = topLevelElements.Where(e => e != null).ToList();
            // Each stack entry carries its own location text for messages and its depth; the top
            // level has depth 1.
            Stack<(IReadOnlyList<ScriptingElementBase> Elements, string Location, int Depth)> pending = new();
            pending.Push((level, Resources.ScriptOrderValidator_Location_Script, 1));

            // Containers already visited (reference equality): a container owned by several parents is walked and reported only once.
            HashSet<ScriptingElementBase> bookedContainers = new(ReferenceEqualityComparer.Instance);
            while (pending.Count > 0)
            {
                (IReadOnlyList<ScriptingElementBase> elements, string location, int depth) = pending.Pop();
                // The problem is checked before the depth cap, so a container beyond MaxScanDepth
                // is still reported, but its children are not pushed.
                string? problem = DescribeProblem(elements, location);
                if (problem != null)
                {
                    problems.Add(problem);
                }

                if (depth > MaxScanDepth)
                {
                    continue;
                }

                // Children are pushed in descending OrderNo so that they pop in ascending order
                // and problems appear in script order.
                IEnumerable<ScriptingElementBase> children = elements.OrderByDescending(e => e.OrderNo);
                foreach (ScriptingElementBase child in children)
                {
                    // An element already expanded through another parent is not expanded again,
                    // which also stops endless looping on cycles.
                    if (!bookedContainers.Add(child))
                    {
                        continue;
                    }

                    foreach (var (branch, branchLocation) in GetChildLists(child))
                    {
                        pending.Push((branch, branchLocation, depth + 1));
                    }
                }
            }

            return problems;
        }

        /// <summary>Returns a localized problem description for one element list when its order numbers are not the contiguous set 1..count, or null when they are.</summary>
        private static string? DescribeProblem(IReadOnlyList<ScriptingElementBase>? elements, string location)
        {
            // Sorting first means only the set of numbers matters, not the list order. Examples:
            // 1,3,4 fails because 3 is not 2; 1,1,2 fails; an empty list passes.
            List<int> actual = elements.Select(e => e.OrderNo).OrderBy(n => n).ToList();
            bool contiguous = actual.Select((orderNo, index) => orderNo == index + 1).All(ok => ok);
            if (contiguous)
            {
                return null;
            }

            return string.Format(CultureInfo.CurrentCulture, Resources.ScriptOrderValidator_Problem_Format, location, string.Join(", ", actual), actual.Count);
        }

        /// <summary>Every independently numbered child list of a container (the switch case labels name the branches, the group body has no label).</summary>
        private static IEnumerable<(IReadOnlyList<ScriptingElementBase> Elements, string Location)> GetChildLists(ScriptingElementBase element)
        {
            switch (element)
            {
                case ScriptingGroup scriptingGroup:
                    // An unnamed group falls back to its type label so the message still points
                    // somewhere.
                    string groupName = string.IsNullOrWhiteSpace(scriptingGroup.UserRepresentation) ? scriptingGroup.TypeLabel : scriptingGroup.UserRepresentation;
                    yield return (scriptingGroup.Elements.Where(e => e != null).ToList(), string.Format(CultureInfo.CurrentCulture, Resources.ScriptOrderValidator_Location_Group, groupName));
                    break;

                case ScriptingSwitch scriptingSwitch:
                    // The default case is included, so its body is checked as its own
                    // independently numbered container.
                    foreach (ScriptingSwitchCase switchCase in scriptingSwitch.AllCases.Where(c => c != null))
                    {
                        yield return (switchCase.CaseElements.Where(e => e != null).ToList(), string.Format(CultureInfo.CurrentCulture, Resources.ScriptOrderValidator_Location_Case, scriptingSwitch.Variable, switchCase.Representation));
                    }
                    break;
            }
        }

    }
}
