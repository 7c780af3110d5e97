/*
 * Stacks the data axes and publishes a shared TickCount through PropertyChanged. Each time it is
 * resized, it works out how many label lines fit in its height and picks 11, 5 or 3 ticks. A data
 * format set through UpdateTickCount overrides that with 2 ticks when it is Bit. One field holds
 * that format, so the most recent call wins for every axis listening.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.viewmodel.modules.oscilloscope;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    internal class PnDOscDataAxisContainer : StackPanel, IPnDOscDataAxisContainer
    {
        private const int _MAX_TICK_LABELS = 11;
        private OscilloscopeDataFormat _containerDataFormat;

        private int _tickCount = _MAX_TICK_LABELS;

        public int TickCount
        {
            // A Bit format forces two ticks, for the 1 and 0 rows, while the size-based count is
            // kept for other formats.
            get => _containerDataFormat == OscilloscopeDataFormat.Bit ? 2 : _tickCount;
            private set
            {
                // Notifies only on a real change, so a resize that keeps the same count does not
                // relay out the axes.
                if (_tickCount != value)
                {
                    _tickCount = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public void UpdateTickCount(OscilloscopeDataFormat channelDataFormat)
        {
            _containerDataFormat = channelDataFormat;
            // Always notifies, even when the format is unchanged, so listening axes read TickCount
            // again.
            NotifyPropertyChanged("TickCount");
        }

        public PnDOscDataAxisContainer()
        {
            SizeChanged += PnDOscDataAxisContainerSizeChanged;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void PnDOscDataAxisContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Counts how many one-decimal label lines fit in the height. For example, a height of
            // 100 with 16 high lines gives 6.25.
            var maxDVMLabelCount = (ActualHeight / new TextBlock().MeasureString(9.ToString("F1")).Height);

            // Out-of-range quotients become Int32.MaxValue and then fall into the top bracket
            // below.
            var dynamicTickCount = maxDVMLabelCount < 0 || maxDVMLabelCount > Int32.MaxValue ? Int32.MaxValue : (Int32)maxDVMLabelCount;

            // Buckets the count: more than 11 gives 11, 6 to 11 give 5, and 5 or fewer give 3. The
            // example count of 6 therefore gives 5.
            if (dynamicTickCount > _MAX_TICK_LABELS)
            {
                dynamicTickCount = _MAX_TICK_LABELS;
            }
            else if (dynamicTickCount > 5)
            {
                dynamicTickCount = 5;
            }
            else
            {
                dynamicTickCount = 3;
            }

            TickCount = dynamicTickCount;
        }
    }
}
