namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

/// <summary>
/// Pure "Fit" visibility test for the scripting graph.
///
/// <para>
/// Fit must reveal <b>every</b> node. A node placed far outside the rest of the content
/// must still count, or Fit leaves it off-screen.
/// </para>
///
/// <para>
/// This is a pure, deterministic function of the layout extent and the current
/// viewport, with no history, and free of any WPF/View dependency — plain
/// <c>double</c> geometry only.
/// </para>
/// </summary>
public static class GraphViewportFit
{
	/// <summary>
	/// This tolerance is half a layout pixel per side, which absorbs rounding from the division by
	/// zoom.
	/// </summary>
	private const double Epsilon = 0.5;

	/// <summary>
	/// Whether the whole layout extent is inside the current viewport.
	///
	/// <para>
	/// The window spans <c>viewportLeft .. viewportLeft + viewportWidth / zoom</c>, and
	/// likewise vertically. The extent is visible only when it is inside that window on
	/// all four sides, with <see cref="Epsilon"/> of float tolerance.
	/// </para>
	/// </summary>
	public static bool IsWholeGraphVisible(
		double extentLeft, double extentTop, double extentWidth, double extentHeight,
		double viewportLeft, double viewportTop, double viewportWidth, double viewportHeight, double zoom)
	{
		// An empty extent has nothing to reveal; nothing else to check.
		if (!(extentWidth > 0) || !(extentHeight > 0))
		{
			// This check also catches NaN sizes, because !(NaN > 0) is true.
			return true;
		}

		// With no viewport measured yet (first layout pass) nothing can be judged.
		if (!(zoom > 0) || double.IsInfinity(zoom) || !(viewportWidth > 0) || !(viewportHeight > 0))
		{
			// Non-positive, NaN or infinite zoom, or an unmeasured viewport, reports "not visible"
			// rather than dividing by zero.
			return false;
		}

		// Viewport width is in screen pixels, so dividing by zoom gives layout units. For example,
		// 800 px at zoom 2 spans 400 layout units from viewportLeft.
		var viewportRight = viewportLeft + viewportWidth / zoom;
		var viewportBottom = viewportTop + viewportHeight / zoom;

		// All four edges must fit. An extent larger than the window can never pass, whatever the
		// offset.
		return extentLeft >= viewportLeft - Epsilon
			&& extentTop >= viewportTop - Epsilon
			&& extentLeft + extentWidth <= viewportRight + Epsilon
			&& extentTop + extentHeight <= viewportBottom + Epsilon;
	}
}
