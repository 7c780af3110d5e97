using System;
using System.Collections.Generic;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

/// <summary>
/// Encapsulates per-script undo/redo history.
/// <para>
/// <b>Change-group semantics:</b> consecutive property edits on the same element reuse an
/// existing undo entry rather than creating a new one. The caller drives this by passing a
/// string group key that identifies the element being edited.
/// The first edit in a new key group pushes a new baseline snapshot; subsequent edits in
/// the same group are free — the undo already holds the state to return to.
/// </para>
/// </summary>
public sealed class UndoRedoHistory<TSnapshot> {
  private const int MaxHistoryEntries = 100;

  private readonly List<(string GroupKey, TSnapshot State)> _undoStack = [];
  private readonly List<TSnapshot>                          _redoStack = [];

  // -------------------------------------------------------------------------
  // Public properties
  // -------------------------------------------------------------------------

  public bool CanUndo => _undoStack.Count > 0;
  public bool CanRedo => _redoStack.Count > 0;

  // -------------------------------------------------------------------------
  // Mutation
  // -------------------------------------------------------------------------

  /// <summary>
  /// Record a change. If the most recent undo entry already belongs to the same
  /// <paramref name="groupKey"/>, no new entry is pushed — the earlier snapshot is
  /// still the correct baseline for this group.
  /// Clears the redo stack (we have diverged from the history branch).
  /// Excess entries beyond <see cref="MaxHistoryEntries"/> are discarded (oldest first).
  /// </summary>
  public void RecordChange(string groupKey, TSnapshot previousSnapshot) {
    // An empty stack always starts a group; otherwise only a key differing from the top entry
    // pushes, so edits A, A, B give two entries.
    bool isNewGroup = _undoStack.Count == 0 || _undoStack[^1].GroupKey != groupKey;

    if (isNewGroup) {
      PushUndo(groupKey, previousSnapshot);
    }

    // Runs even when no entry was pushed, so any edit drops redo history.
    _redoStack.Clear();
  }

  /// <summary>
  /// Restore undo. Returns the baseline snapshot to load; <paramref name="currentSnapshot"/>
  /// is pushed onto the redo stack.
  /// </summary>
  public TSnapshot Undo(TSnapshot currentSnapshot) {
    // With nothing to undo the current state is returned unchanged and no redo entry is created.
    if (!CanUndo) {
      return currentSnapshot;
    }

    TSnapshot restored = PopUndo();
    PushRedo(currentSnapshot);
    return restored;
  }

  /// <summary>
  /// Redo the last undone change. Returns the snapshot to load;
  /// <paramref name="currentSnapshot"/> is pushed back onto the undo stack
  /// under a fresh unique group key.
  /// </summary>
  public TSnapshot Redo(TSnapshot currentSnapshot) {
    if (!CanRedo) {
      return currentSnapshot;
    }

    TSnapshot restored = PopRedo();
    // A fresh key keeps the next edit from merging into this redo entry, since no later edit can
    // carry the same key.
    PushUndo(Guid.NewGuid().ToString(), currentSnapshot);
    return restored;
  }

  /// <summary>Clear the entire history.</summary>
  public void Clear() {
    _undoStack.Clear();
    _redoStack.Clear();
  }

  /// <summary>
  /// Pop the most recent undo entry without touching the redo stack.
  /// </summary>
  public void DiscardLastChange() {
    if (CanUndo) {
      // Removes the top baseline without restoring it; the caller keeps the current state.
      PopUndo();
    }
  }

  // -------------------------------------------------------------------------
  // Private helpers
  // -------------------------------------------------------------------------

  private void PushUndo(string groupKey, TSnapshot snapshot) {
    _undoStack.Add((groupKey, snapshot));
    // Capped at 100: the 101st push drops the oldest entry, so the earliest baseline becomes
    // unreachable.
    if (_undoStack.Count > MaxHistoryEntries) {
      _undoStack.RemoveAt(0);
    }
  }

  private TSnapshot PopUndo() {
    TSnapshot snapshot = _undoStack[^1].State;
    _undoStack.RemoveAt(_undoStack.Count - 1);
    return snapshot;
  }

  private void PushRedo(TSnapshot snapshot) {
    _redoStack.Add(snapshot);
    if (_redoStack.Count > MaxHistoryEntries) {
      _redoStack.RemoveAt(0);
    }
  }

  private TSnapshot PopRedo() {
    TSnapshot snapshot = _redoStack[^1];
    _redoStack.RemoveAt(_redoStack.Count - 1);
    return snapshot;
  }
}
