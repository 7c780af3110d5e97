namespace lanbenia.pnds.viewmodel.application.areas.settings
{
	/// <summary>
	/// Represents a theme menu item.
	/// </summary>
	public class ThemeMenuViewModel
	{
		/// <summary>
		/// Gets or sets the displayed name.
		/// </summary>
		public string DisplayName { get; set; } = null!;

		/// <summary>
		/// Gets or sets a value indicating whether this theme is the currently active theme.
		/// </summary>
		public bool IsCurrent { get; set; }
	}
}
