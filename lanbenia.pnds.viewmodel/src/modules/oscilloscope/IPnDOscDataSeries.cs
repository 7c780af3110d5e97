/*
 * Defines an oscilloscope sample series that grows through time-value pairs passed to AddData and
 * is read through iterators. An iterator steps either way, seeks the last sample at or before a
 * time or the first at or after it, compares for equality, and can be cloned.
 */
using System;
using System.ComponentModel;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope;

public interface IPnDOscDataSeries
    : INotifyPropertyChanged
{
    int Length { get; }
    double LastTimeSample { get; }

    void AddData(double time, double value);
    IPnDOscDataSeriesIterator GetIterator();
}

public interface IPnDOscDataSeriesIterator
    : IEquatable<IPnDOscDataSeriesIterator>
{
    PnDOscDataSample Value { get; }
    ref readonly PnDOscDataSample ValueRef { get; }
    IPnDOscDataSeries DataSeries { get; }
    bool MovePrevious();
    bool MoveNext();
    bool FindLastLessOrEqual(double time);
    bool FindFirstEqualOrGreater(double time);
    IPnDOscDataSeriesIterator Clone();
}
