/*
 * Base of the scripting tree, in which groups and switches hold child elements and commands are
 * leaves. JSON tags each element with a $type name so the matching subclass is rebuilt on load.
 * The static helpers walk the tree with explicit stacks instead of recursion: PopulateFrom fills a
 * fresh copy during deep duplication, ComputeMaxNestingDepth measures depth against
 * MaxNestingDepth, and ClampOversizedSwitchCases trims switches that have too many cases. In the
 * copy and clamp walks, sets compared by reference keep a node reachable twice from being handled
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json.Serialization;
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.model.persistance.tree.data;

/// <summary>
/// Saved JSON names elements by these discriminator strings, so renaming one stops existing data
/// from loading into that subclass.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(ScriptingCommand), "ScriptingCommand")]
[JsonDerivedType(typeof(ScriptingSwitch), "ScriptingSwitch")]
[JsonDerivedType(typeof(ScriptingGroup), "ScriptingGroup")]
public abstract class ScriptingElementBase : IComparable<ScriptingElementBase>
{
    public virtual int OrderNo { get; set; }

    public ScriptingElementType ElementType { get; set; }

    public abstract string TypeLabel { get; }

    /// <summary>
    /// Duplicate is the public entry point. CreateShallowCopy builds a node without its descendants
    /// and is what PopulateFrom calls for each node it copies.
    /// </summary>
    public abstract ScriptingElementBase Duplicate(int orderNo);
    protected abstract ScriptingElementBase CreateShallowCopy(int orderNo);

    /// <summary>
    /// Defaults to the enum name of ElementType. ScriptingCommand overrides it with its localized
    /// text.
    /// </summary>
    public virtual string Representation
    {
        get => ElementType.ToString();
    }

    /// <summary>
    /// Maximum nesting depth for the scripting element tree.
    /// </summary>
    public const int MaxNestingDepth = 100;
    public virtual string UserRepresentation { get; set; } = string.Empty;
    public virtual int CompareTo(ScriptingElementBase other)
        => OrderNo.CompareTo(other.OrderNo);

    /// <summary>
    /// Deep copy. The shallow copy gives the root the new orderNo, then PopulateFrom adds copies of
    /// every descendant, each keeping its own OrderNo.
    /// </summary>
    internal static ScriptingElementBase DuplicateSubtree(ScriptingElementBase source, int orderNo)
    {
        ScriptingElementBase copy = source.CreateShallowCopy(orderNo);
        PopulateFrom(source, copy);
        return copy;
    }

    // Worklist traversal of the subtree rooted at `source`, populating a freshly created `dest` hierarchy that
    // mirrors it 1:1. Both sides are drained from the same LIFO stack in lockstep; each child copy is attached
    // to its already existing parent copy. Explicit stack instead of recursion, consistent with ComputeMaxNestingDepth.
    internal static void PopulateFrom(object source, object dest)
    {
        // Each entry pairs a source node with the copy already made for it, so children are
        // attached to the right parent.
        Stack<(object S, object D)> stack = new Stack<(object S, object D)>();
        stack.Push((source, dest));
        // Reference equality, not Equals, decides whether a node was seen. The root is marked
        // first, so a child that refers back to it is skipped.
        HashSet<object> visited = new HashSet<object>(ReferenceEqualityComparer.Instance) { source };

        while (stack.Count > 0)
        {
            (object src, object dst) = stack.Pop();

            switch (src)
            {
                case ScriptingGroup group:
                {
                    ScriptingGroup destGroup = (ScriptingGroup)dst;
                    // Group children are appended in ascending OrderNo, whatever order the source
                    // list is in.
                    foreach (ScriptingElementBase child in group.Elements.OrderBy(e => e.OrderNo))
                    {
                        // A node already reached elsewhere in the walk is not copied again.
                        if (!visited.Add(child)) continue;
                        ScriptingElementBase childCopy = child.CreateShallowCopy(child.OrderNo);
                        destGroup.Elements.Add(childCopy);
                        stack.Push((child, childCopy));
                    }

                    break;
                }

                case ScriptingSwitch sw:
                {
                    ScriptingSwitch destSw = (ScriptingSwitch)dst;
                    // Cases are copied in their stored order. The default case is handled
                    // separately below.
                    foreach (ScriptingSwitchCase scase in sw.Cases)
                    {
                        if (!visited.Add(scase)) continue;
                        ScriptingSwitchCase caseCopy = scase.CreateShallowCopy();
                        destSw.Cases.Add(caseCopy);
                        stack.Push((scase, caseCopy));
                    }

                    // The default case is not in Cases. Its fields are copied onto the DefaultCase
                    // the shallow switch copy already has, so both must be non-null here.
                    ScriptingSwitchCase srcDefault = sw.DefaultCase;
                    ScriptingSwitchCase destDefault = destSw.DefaultCase;
                    destDefault.CaseOrderNo = srcDefault.CaseOrderNo;
                    destDefault.CaseSign = srcDefault.CaseSign;
                    destDefault.CaseValue = srcDefault.CaseValue;
                    destDefault.UserRepresentation = srcDefault.UserRepresentation;
                    // Emptied so that only the copies pushed by the walk end up in it.
                    destDefault.CaseElements.Clear();
                    if (visited.Add(srcDefault))
                        stack.Push((srcDefault, destDefault));
                    break;
                }

                case ScriptingSwitchCase caseElement:
                {
                    ScriptingSwitchCase destCase = (ScriptingSwitchCase)dst;
                    // Case elements keep their stored order and are not sorted like group
                    // children.
                    foreach (ScriptingElementBase child in caseElement.CaseElements)
                    {
                        if (!visited.Add(child)) continue;
                        ScriptingElementBase childCopy = child.CreateShallowCopy(child.OrderNo);
                        destCase.CaseElements.Add(childCopy);
                        stack.Push((child, childCopy));
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Top-level elements have depth 1, and switch cases add no level. Example: a group holding a
    /// switch whose case holds a command gives depths 1, 2 and 3, so the result is 3. An empty
    /// input gives 0. The walk stops at the first depth above 100 and returns it.
    /// </summary>
    public static int ComputeMaxNestingDepth(IEnumerable<ScriptingElementBase> topLevelElements)
    {
        Stack<(ScriptingElementBase Element, int Depth)> stack = new();
        foreach (ScriptingElementBase element in topLevelElements)
            stack.Push((element, 1));

        int max = 0;
        while (stack.Count > 0)
        {
            (ScriptingElementBase element, int depth) = stack.Pop();
            max = System.Math.Max(max, depth);

            // The early return also ends the walk if the tree refers back to itself, since depth
            // keeps rising and there is no visited set here.
            if (depth > MaxNestingDepth)
                return depth;

            foreach (ScriptingElementBase child in GetNestedChildren(element))
                stack.Push((child, depth + 1));
        }

        return max;
    }

    /// <summary>
    /// Switch children come from AllCases, so default-case elements are measured too.
    /// </summary>
    static IEnumerable<ScriptingElementBase> GetNestedChildren(ScriptingElementBase element) => element switch
    {
        ScriptingGroup group => group.Elements,
        ScriptingSwitch sw => sw.AllCases.SelectMany(c => c.CaseElements),
        _ => Enumerable.Empty<ScriptingElementBase>()
    };

    /// <summary>
    /// Clamps every <see cref="ScriptingSwitch"/> in <paramref name="topLevelElements"/> (and
    /// nested ones) to at most <see cref="MaxNestingDepth"/> cases, keeping the first N cases
    /// in declaration order. <br/>
    /// Destructive: truncated cases and their nested elements are discarded.
    /// </summary>
    /// <returns>The number of switches that were clamped.</returns>
    public static int ClampOversizedSwitchCases(IEnumerable<ScriptingElementBase> topLevelElements)
    {
        Stack<ScriptingElementBase> stack = new Stack<ScriptingElementBase>(topLevelElements);
        HashSet<ScriptingElementBase> visited = new HashSet<ScriptingElementBase>(ReferenceEqualityComparer.Instance);
        int clamped = 0;

        while (stack.Count > 0)
        {
            ScriptingElementBase current = stack.Pop();
            if (!visited.Add(current)) continue;

            // Example: a switch with 150 cases keeps its first 100 and counts as one clamp.
            // Exactly 100 cases are left alone, and the default case is outside Cases.
            if (current is ScriptingSwitch sw && sw.Cases.Count > MaxNestingDepth)
            {
                sw.Cases = sw.Cases.Take(MaxNestingDepth).ToList();
                clamped++;
            }

            // Children are read after the clamp, so elements of removed cases are never visited.
            foreach (ScriptingElementBase child in GetNestedChildren(current))
                stack.Push(child);
        }

        return clamped;
    }
}
