/*
 * Tests PnDOscDataSeries and its iterator over 1500 samples, which span two blocks. It covers a
 * walk in both directions, searches by time, a clone that moves on its own, and the refusal of a
 * sample earlier than the last one. SeriesOf puts sample i at time 2i with value i, so each value
 * equals its index and each time is even.
 */
using lanbenia.pnds.viewmodel.modules.oscilloscope;

namespace lanbenia.pnds.tests.viewmodel.modules;

public class OscilloscopeDataSeriesTests
{
    // More samples than one block holds (1024), so the walks and searches cross a block boundary.
    private static PnDOscDataSeries SeriesOf(int count)
    {
        var series = new PnDOscDataSeries();
        for (int i = 0; i < count; i++)
        {
            series.AddData(i * 2.0, i);
        }
        return series;
    }

    [Fact]
    public void IteratorWalksTheSamplesInOrderAcrossBlocks()
    {
        PnDOscDataSeries series = SeriesOf(1500);
        IPnDOscDataSeriesIterator iterator = series.GetIterator();

        // GetIterator starts on the first sample, so that sample is counted before any MoveNext.
        int seen = 1;
        double lastValue = iterator.Value.Value;
        while (iterator.MoveNext())
        {
            // Values rise by exactly one, also from sample 1023 to 1024 where the block changes.
            Assert.Equal(lastValue + 1, iterator.Value.Value);
            lastValue = iterator.Value.Value;
            seen++;
        }
        Assert.Equal(1500, seen);
        Assert.Equal(1500, series.Length);
        Assert.Equal(2998.0, series.LastTimeSample);

        while (iterator.MovePrevious())
        {
            seen--;
        }
        Assert.Equal(1, seen);
        Assert.Equal(0.0, iterator.Value.Time);
    }

    [Fact]
    public void SearchesFindTheSampleAroundATimeInEitherDirection()
    {
        PnDOscDataSeries series = SeriesOf(1500);
        IPnDOscDataSeriesIterator iterator = series.GetIterator();

        Assert.True(iterator.FindLastLessOrEqual(2051.0));   // sample 1025 (time 2050), second block
        Assert.Equal(1025.0, iterator.Value.Value);

        Assert.True(iterator.FindFirstEqualOrGreater(2045.0)); // back to sample 1023 (time 2046), first block
        Assert.Equal(1023.0, iterator.Value.Value);

        Assert.True(iterator.FindLastLessOrEqual(11.0));       // far back: sample 5 (time 10)
        Assert.Equal(5.0, iterator.Value.Value);
        Assert.False(iterator.FindLastLessOrEqual(10.0));      // already there: the position stays

        // The clone starts at the same position but moves on its own: after its MoveNext the two
        // differ.
        IPnDOscDataSeriesIterator clone = iterator.Clone();
        Assert.True(clone.Equals(iterator));
        clone.MoveNext();
        Assert.False(clone.Equals(iterator));
    }

    [Fact]
    public void SamplesOutOfTimeOrderAreRefused()
    {
        PnDOscDataSeries series = SeriesOf(3);

        // Time 1.0 is earlier than the last sample's time 4.0, so the sample is refused and the
        // length stays 3.
        Assert.Throws<ArgumentException>(() => series.AddData(1.0, 0));
        Assert.Equal(3, series.Length);
    }
}
