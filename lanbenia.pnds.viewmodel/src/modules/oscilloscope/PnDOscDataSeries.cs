/*
 * Stores an oscilloscope trace as a growing sequence of time-ordered samples, and lets callers
 * walk and search it with cursors. AddData appends each sample to the last fixed-size block in a
 * linked list and opens a new block only when the last one is full, so every block except the last
 * is always full. Iterators keep a block node and an index into that block, and rely on that
 * layout to step across block boundaries. Length is raised as a property change after each append.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{

    public class PnDOscDataSeries : IPnDOscDataSeries, INotifyPropertyChanged
    {
        /// <summary>
        /// Every block before the last holds exactly SampleDataBlock.Capacity samples, because a
        /// new block is appended only after the previous last block reaches Capacity.
        /// </summary>
        private readonly LinkedList<SampleDataBlock> _dataBlocksList = new();
        
        private int _length;
        /// <summary>
        /// Starts at 0, so AddData rejects a negative time even for the very first sample.
        /// </summary>
        private double _lastTimeValue = 0;
        public event PropertyChangedEventHandler? PropertyChanged;

        public int Length => _length;

        public double LastTimeSample => _lastTimeValue;

        /// <summary>
        /// When no sample exists yet, the iterator starts on a null node and binds to the first
        /// block lazily on its first move or search.
        /// </summary>
        public IPnDOscDataSeriesIterator GetIterator()
        {
            return new PnDOscDataSeriesIterator(this, _dataBlocksList.First, 0);
        }

        public void AddData(double time, double value)
        {
            // Only a strictly earlier time is rejected; equal times are accepted, so times are
            // non-decreasing. The search methods depend on this order.
            if (time < _lastTimeValue)
            {
                throw new ArgumentException("The sampling time is not sequential.");
            }

            lock(_dataBlocksList)
            {
                var newLastNode = false;
                SampleDataBlock? lastBlock = null;
                if (_dataBlocksList.Last != null && _dataBlocksList.Last.Value.Size < SampleDataBlock.Capacity)
                {
                    lastBlock = _dataBlocksList.Last.Value;
                }
                else
                {
                    lastBlock = new SampleDataBlock();
                    newLastNode = true;
                }

                // The new block is filled before it is linked, so every node in the list holds at
                // least one sample. The searches read Value[0] and Value[Size - 1] of neighbouring
                // blocks and depend on this.
                lastBlock.AddData(new PnDOscDataSample(time, value));
                if (newLastNode)
                {
                    _dataBlocksList.AddLast(lastBlock);
                }

                _lastTimeValue = time;
                _length++;

                // The event is raised while the lock is still held, so handlers run inside it on
                // the thread that added the sample.
                NotifyPropertyChanged(nameof(Length));
            }
        }
        
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fixed array of Capacity slots, filled from index 0; Size counts the filled slots.
        /// </summary>
        private sealed class SampleDataBlock
        {
            public const int Capacity = 1024;

            private readonly PnDOscDataSample[] _samples = new PnDOscDataSample[Capacity];

            public int Size { get; private set; } = 0;

            /// <summary>
            /// Returns a reference into the array so ValueRef can read a sample without copying it.
            /// The index is not checked against Size, so slots past Size read as default samples.
            /// </summary>
            public ref PnDOscDataSample this[int i] => ref _samples[i];

            /// <summary>
            /// A full block throws instead of growing; AddData in the series avoids this by opening
            /// a new block once Size reaches Capacity.
            /// </summary>
            public void AddData(PnDOscDataSample sample)
            {
                if (Size < Capacity)
                {
                    _samples[Size] = sample;
                    Size++;
                }
                else
                {
                    throw new InvalidOperationException(Properties.Resources.SampleDataBlock_AddData_The_data_block_is_full);
                }
            }
        }

        /// <summary>
        /// Cursor over the series made of a block node and an index inside that block; each
        /// instance moves independently of the others.
        /// </summary>
        private class PnDOscDataSeriesIterator : IPnDOscDataSeriesIterator, IEquatable<IPnDOscDataSeriesIterator>
        {
            private readonly PnDOscDataSeries _parent;
            /// <summary>
            /// Null until the series has at least one block; EnsureNode and the search methods then
            /// bind it to the first block at index 0.
            /// </summary>
            private LinkedListNode<SampleDataBlock> _linkedListNode;

            private int _valueIndex = 0;

            public PnDOscDataSeriesIterator(PnDOscDataSeries parent, LinkedListNode<SampleDataBlock> linkedListNode,
                int valueIndex)
            {
                _parent = parent;
                _linkedListNode = linkedListNode;
                _valueIndex = valueIndex;
            }

            public PnDOscDataSample Value => _linkedListNode.Value[_valueIndex];

            public ref readonly PnDOscDataSample ValueRef => ref _linkedListNode.Value[_valueIndex];

            public IPnDOscDataSeries DataSeries => _parent;

            /// <summary>
            /// Stepping back into the previous block lands on index Capacity - 1, which is valid
            /// because every block before the last is full.
            /// </summary>
            public bool MovePrevious()
            {
                if (!EnsureNode()) return false;

                if (_valueIndex > 0)
                {
                    _valueIndex--;
                    return true;
                }

                if (_linkedListNode.Previous != null)
                {
                    _linkedListNode = _linkedListNode.Previous;
                    _valueIndex = SampleDataBlock.Capacity - 1;
                    return true;
                }

                return false;
            }

            public bool MoveNext()
            {
                if (!EnsureNode()) return false;

                // Within a block the cursor stops at Size - 1, the last filled slot.
                if (_valueIndex < _linkedListNode.Value.Size - 1)
                {
                    _valueIndex++;
                    return true;
                }

                // The cursor crosses to the next block only from the last slot of a full block. At
                // the end of a partly filled last block it returns false and stays where it is.
                if (_valueIndex == SampleDataBlock.Capacity - 1)
                {
                    if (_linkedListNode.Next != null)
                    {
                        _linkedListNode = _linkedListNode.Next;
                        _valueIndex = 0;
                        return true;
                    }
                }

                return false;
            }

            private bool EnsureNode()
            {
                if (_linkedListNode == null)
                {
                    _linkedListNode = _parent._dataBlocksList.First;
                    _valueIndex = 0;
                }

                return _linkedListNode != null;
            }

            /// <summary>
            /// Moves the cursor to the last sample whose time is at or below time, starting from
            /// the current position. Example: with times 0, 1, 2, 3 and the cursor on 0, time 2.5
            /// ends on 2. If every sample is later than time, the cursor ends on the first sample.
            /// Returns whether the position changed, not whether a match exists.
            /// </summary>
            public bool FindLastLessOrEqual(double time)
            {
                var oldLinkedListNode = _linkedListNode;
                var oldValueIndex = _valueIndex;

                if (_linkedListNode == null)
                {
                    _linkedListNode = _parent._dataBlocksList.First;
                    _valueIndex = 0;
                }

                if (_linkedListNode != null)
                {
                    // Forward case: first skip whole blocks whose first sample is still at or
                    // below time, then step inside the block while the next sample also qualifies.
                    if (_linkedListNode.Value[_valueIndex].Time <= time)
                    {
                        while (_linkedListNode.Next != null && _linkedListNode.Next.Value[0].Time <= time)
                        {
                            _linkedListNode = _linkedListNode.Next;
                            _valueIndex = 0;
                        }

                        while (_valueIndex < _linkedListNode.Value.Size - 1)
                        {
                            if (_linkedListNode.Value[_valueIndex + 1].Time > time) break;
                            _valueIndex++;
                        }
                    }
                    else
                    {
                        // Backward case: skip blocks whose last sample is still later than time,
                        // then step back one sample at a time, crossing into earlier blocks if
                        // needed.
                        while (_linkedListNode.Previous != null &&
                               _linkedListNode.Previous.Value[_linkedListNode.Previous.Value.Size - 1].Time > time)
                        {
                            _linkedListNode = _linkedListNode.Previous;
                            _valueIndex = _linkedListNode.Value.Size - 1;
                        }

                        while (_linkedListNode.Value[_valueIndex].Time > time)
                        {
                            if (_valueIndex > 0)
                            {
                                _valueIndex--;
                            }
                            else
                            {
                                if (_linkedListNode.Previous == null) break;
                                _linkedListNode = _linkedListNode.Previous;
                                _valueIndex = _linkedListNode.Value.Size - 1;
                            }
                        }
                    }
                }

                return oldLinkedListNode != _linkedListNode || oldValueIndex != _valueIndex;
            }

            /// <summary>
            /// Mirror of FindLastLessOrEqual that moves to the first sample whose time is at or
            /// above time. Example: with times 0, 1, 2, 3, time 1.5 ends on 2. If every sample is
            /// earlier than time, the cursor ends on the last sample. Returns whether the position
            /// changed.
            /// </summary>
            public bool FindFirstEqualOrGreater(double time)
            {
                var oldLinkedListNode = _linkedListNode;
                var oldValueIndex = _valueIndex;

                if (_linkedListNode == null)
                {
                    _linkedListNode = _parent._dataBlocksList.First;
                    _valueIndex = 0;
                }

                if (_linkedListNode != null)
                {
                    // Backward case: skip earlier blocks whose last sample is still at or above
                    // time, then step back while the previous sample also qualifies, so among
                    // equal times the first one is found.
                    if (_linkedListNode.Value[_valueIndex].Time >= time)
                    {
                        while (_linkedListNode.Previous != null &&
                               _linkedListNode.Previous.Value[_linkedListNode.Previous.Value.Size - 1].Time >= time)
                        {
                            _linkedListNode = _linkedListNode.Previous;
                            _valueIndex = _linkedListNode.Value.Size - 1;
                        }

                        while (_valueIndex > 0)
                        {
                            if (_linkedListNode.Value[_valueIndex - 1].Time < time) break;
                            _valueIndex--;
                        }
                    }
                    else
                    {
                        // Forward case: skip blocks whose last sample is still below time;
                        // entering a block resets the index to 0.
                        while (_linkedListNode.Value[_linkedListNode.Value.Size - 1].Time < time && _linkedListNode.Next != null)
                        {
                            _linkedListNode = _linkedListNode.Next;
                            _valueIndex = 0;
                        }

                        while (_linkedListNode.Value[_valueIndex].Time < time)
                        {
                            if (_valueIndex >= _linkedListNode.Value.Size - 1) break;
                            _valueIndex++;
                        }
                    }
                }

                return oldLinkedListNode != _linkedListNode || oldValueIndex != _valueIndex;
            }

            /// <summary>
            /// The copy shares the parent series but has its own position, so moving it leaves this
            /// cursor unchanged.
            /// </summary>
            public IPnDOscDataSeriesIterator Clone()
            {
                return new PnDOscDataSeriesIterator(_parent, _linkedListNode, _valueIndex);
            }

            /// <summary>
            /// Two cursors are equal when they reference the same series and the same block node
            /// and have the same index.
            /// </summary>
            public override bool Equals(Object? obj)
            {
                if (obj is not PnDOscDataSeriesIterator other) return false;

                return _parent == other._parent && _linkedListNode == other._linkedListNode &&
                       _valueIndex == other._valueIndex;
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(_parent, _linkedListNode, _valueIndex);
            }

            /// <summary>
            /// Goes through the override, so an iterator of any other IPnDOscDataSeriesIterator
            /// type never compares equal.
            /// </summary>
            bool IEquatable<IPnDOscDataSeriesIterator>.Equals(IPnDOscDataSeriesIterator? other)
            {
                return Equals(other);
            }
        }
    }
}
