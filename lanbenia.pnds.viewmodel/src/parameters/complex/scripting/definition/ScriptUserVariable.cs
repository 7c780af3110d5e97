using System;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

/// <summary>
/// Represents a single variable or command defined inside the user scripting editor,
/// together with the tree level it lives on.
/// </summary>
public sealed class ScriptUserVariable {
  public ScriptUserVariable(string name, ScriptingCommand element, int nestingDepth, string orderPath = "") {
    Name = name;
    Element = element;
    NestingDepth = nestingDepth;
    OrderPath = orderPath;
  }

  public string Name { get; }

  public ScriptingCommand Element { get; }

  /// <summary>
  /// Nesting level of the entry; 0 = root level, higher values are nested deeper.
  /// </summary>
  public int NestingDepth { get; }

  /// <summary>
  /// Execution order as a dot-separated path string, e.g. "1", "1.1", "1.1.1".
  /// </summary>
  public string OrderPath { get; }

  /// <summary>
  /// Whitespace used as indentation for this entry — 4 spaces per nesting level.
  /// </summary>
  public string Indentation => new string(' ', NestingDepth * 4);

  // Indentation prepended so nested entries appear indented when displayed.
  public string DisplayName       => Indentation + Name;
  /// <summary>
  /// Order path is indented like the name, e.g. depth 2 with "1.1.1" gives eight spaces then
  /// "1.1.1".
  /// </summary>
  public string DisplayOrderPath  => Indentation + OrderPath;

  /// <summary>
  /// Two entries are equal only when they share the name and the very same command instance; depth
  /// and order path are ignored, so one command shown at another level still matches.
  /// </summary>
  public override bool Equals(object obj) {
    return obj is ScriptUserVariable other && Name == other.Name && ReferenceEquals(Element, other.Element);
  }

  public override int GetHashCode() {
    // Hashes the element's own hash, which stays in step with Equals only while that type keeps
    // reference hashing or equal values hash alike.
    return HashCode.Combine(Name, Element);
  }
}
