using System;
using System.Collections.Generic;

namespace lanbenia.pnds.viewmodel.application;

/// <summary>
/// Defers handling of submitted items until readiness is signalled. Items
/// submitted before that are queued and replayed, in order, when
/// <see cref="MarkReady"/> is called. Submissions arriving afterwards are
/// handled straight away.
/// </summary>
/// <typeparam name="T">Type of the submitted item.</typeparam>
internal sealed class DeferUntilReady<T>
{
    private readonly Action<T> _handle;
    /// <summary>
    /// Once set, this flag is never reset, so an instance only passes from queueing to direct
    /// handling once.
    /// </summary>
    private bool _isReady;
    private readonly Queue<T> _pending = new();

    public DeferUntilReady(Action<T> handle)
    {
        // A null handler fails here rather than at the first submission.
        _handle = handle ?? throw new ArgumentNullException(nameof(handle));
    }

    /// <summary>Handles an item immediately when ready, otherwise queues it.</summary>
    public void Submit(T item)
    {
        // No locking is done, so Submit and MarkReady are expected on the same thread.
        if (_isReady)
        {
            _handle(item);
            return;
        }

        _pending.Enqueue(item);
    }

    /// <summary>Marks the host ready and replays everything that was queued.</summary>
    public void MarkReady()
    {
        // Set before draining, so an item submitted by the handler during replay is handled at
        // once, ahead of items still queued.
        _isReady = true;

        // If the handler throws, the remaining items stay queued while the flag is already set;
        // they run only if MarkReady is called again.
        while (_pending.Count > 0)
        {
            _handle(_pending.Dequeue());
        }
    }
}
