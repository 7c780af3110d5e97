namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

/// <summary>
/// Pure placement logic for the overlapping node toolbar: whether the row should be hover-revealed <b>below</b>
/// the node instead of above it.
///
/// <para>
/// The row above a node's top edge can be clipped by the top edge of the view. The view asks this helper
/// whether a node is close enough to that top edge that the toolbar row would be clipped, and flips the row
/// to the bottom edge when so.
/// </para>
///
/// <para>
/// Kept free of any WPF dependency — pure <c>double</c> arithmetic.
/// </para>
/// </summary>
public static class NodeToolbarPlacement
{
	/// <summary>The Height the hover toolbar row reserves above its host when revealed (logical pixels).</summary>
	public const double ToolbarHeight = 22.0;

	/// <summary>
	/// Whether the row must move below the node: the node's top edge minus the viewport top, times the applied
	/// zoom, is less than <see cref="ToolbarHeight"/>. False whenever zoom/metrics are degenerate.
	/// </summary>
	public static bool ShouldPlaceBelow(double nodeTop, double viewportTop, double zoom)
	{
		// Infinite nodeTop or viewportTop is not rejected here. Only NaN and a bad zoom give
		// false.
		if (double.IsNaN(zoom) || double.IsInfinity(zoom) || zoom <= 0 || double.IsNaN(nodeTop) || double.IsNaN(viewportTop))
		{
			return false;
		}

		// The layout distance is scaled to screen pixels. For example, a 15-unit gap at zoom 1.2
		// gives 18 < 22, so the toolbar goes below.
		return (nodeTop - viewportTop) * zoom < ToolbarHeight;
	}
}
