/*
 * Describes the visible time window as an immutable start and end pair. Offset shifts the window,
 * and Zoom scales its distance from an origin time; both return a new instance.
 */
using System;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{
    public class PnDViewPort
    {
        public PnDViewPort(double startTime, double endTime) 
        {
            // The ordering check is skipped whenever either bound is exactly 0, so a window such
            // as (5, 0) is accepted.
            if (startTime != 0 && endTime != 0 && startTime >= endTime)
            {
                throw new ArgumentException(Properties.Resources.PnDViewPort_PnDViewPort_Start_time_must_be_before_the_end_time);
            }
            StartTime = startTime;
            EndTime = endTime;
        }

        public double StartTime { get; }
        public double EndTime { get; }

        public double Width => EndTime - StartTime;

        public PnDViewPort Offset(double x)
        {
            return new PnDViewPort(StartTime + x, EndTime + x);
        }

        /// <summary>
        /// Scales both bounds about origin. Example: window 0 to 10, origin 5, factor 2 gives -5 to
        /// 15, and factor 0.5 gives 2.5 to 7.5. The factor must be positive.
        /// </summary>
        public PnDViewPort Zoom(double origin, double factor)
        {
            if (factor <= 0)
            {
                throw new ArgumentException(Properties.Resources.PnDViewPort_Zoom_Zoom_factor_must_be_positive_value, nameof(factor));
            }
            var newStart = ((StartTime - origin) * factor) + origin;
            var newEnd = ((EndTime - origin) * factor) + origin;
            
            return new PnDViewPort(newStart, newEnd);
        }
    }
}
