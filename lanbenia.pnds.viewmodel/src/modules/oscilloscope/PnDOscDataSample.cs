/*
 * Holds one oscilloscope sample as an immutable time and value pair, and converts it to a WPF
 * point with time as X.
 */
using System.Windows;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{
    public readonly struct PnDOscDataSample
    {
        public PnDOscDataSample(double time, double value)
        {
            Time = time;
            Value = value;
        }

        public double Time { get; }
        public double Value { get; }

        public Point ToPoint()
        {
            return new Point(Time, Value);
        }
    }
}
