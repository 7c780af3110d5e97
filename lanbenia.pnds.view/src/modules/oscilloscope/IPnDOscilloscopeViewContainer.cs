using lanbenia.pnds.viewmodel.modules.oscilloscope;
using System.Windows.Media;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    /// <summary>
    /// Shared state and drawing settings for the views hosted in one oscilloscope container.
    /// </summary>
    internal interface IPnDOscilloscopeViewContainer
    {

        /// <summary>
        /// When set, the view follows the newest sample instead of staying where it was panned.
        /// </summary>
        bool AutoScroll { get; set; }

        bool Panning { get; set; }

        bool GlobalSelecting { get; set; }

        bool MouseOver { get; set; }

        /// <summary>
        /// The sometimes clamped view rectangle of the data available in world space.
        /// </summary>
        PnDViewPort ViewPortWorld { get; set; }

        /// <summary>
        /// The visible region of time-series that should be shown.
        /// Cursor mouse wheel adjusts this history length.
        /// </summary>
        int HistorySeriesShown { get; set; }

        Color DrawingBackground { get; }

        Color TickLineColor { get; }

        SolidColorBrush Crosshair { get; }

        /// <summary>
        /// Retrieves the x-axis position of the most future sample (Xmax).
        /// </summary>
        double GetMaxLastTimeSample();

        /// <summary>
        /// Updates mouse-over and crosshair state for the given view; selecting tells whether a
        /// selection drag is in progress.
        /// </summary>
        void DoMouseMoved(IPnDOscilloscopeView view, bool selecting);

        /// <summary>
        /// Requests a repaint; pair with CheckNeedsRedraw in the repaint handler.
        /// </summary>
        void SetNeedsRedraw();

        /// <summary>
        /// Returns true if redraw was triggered since checkValue.
        /// Sets checkValue to current value.
        /// Prevents lost redraws in repaint handler.
        /// </summary>
        bool CheckNeedsRedraw(ref uint checkValue);
    }

}
