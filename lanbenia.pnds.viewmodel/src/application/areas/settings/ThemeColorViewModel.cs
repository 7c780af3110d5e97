using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.application.areas.settings
{
	/// <summary>
	/// Represents a color entry that can be edited within a theme.
	/// </summary>
	public class ThemeColorViewModel : ObservableRecipient
	{
		private Color _color;
		private string _name = string.Empty;
		private string _code = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="ThemeColorViewModel"/> class.
		/// </summary>
		public ThemeColorViewModel()
		{
			IsActive = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ThemeColorViewModel"/> class with a name and color code.
		/// </summary>
		/// <param name="name">The resource name of the color.</param>
		/// <param name="code">The hexadecimal color code.</param>
		public ThemeColorViewModel(string name, string code)
		{
			_name = name;
			_code = code;

			// Convert hex code to Color structure
			_color = (Color)ColorConverter.ConvertFromString(_code);
		}

		/// <summary>
		/// Gets or sets the resource name of the color (e.g. BackgroundColor1).
		/// </summary>
		public string Name
		{
			get => _name;
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Gets or sets the hexadecimal color code (e.g. #1A1C1E).
		/// </summary>
		public string Code
		{
			get => _code;
			set
			{
				_code = value;
				OnPropertyChanged("Code");
			}
		}

		/// <summary>
		/// Gets or sets the typed color value represented by <see cref="Code"/>.
		/// </summary>
		public Color Color
		{
			get => _color;
			set
			{
				_color = value;
				// Color's ToString gives the #AARRGGBB form, so a Color built from #1A1C1E writes
				// back a Code of #FF1A1C1E. Setting Code, by contrast, leaves Color unchanged.
				_code = _color.ToString();
				OnPropertyChanged("Color");
				OnPropertyChanged("Code");
			}
		}
	}
}
