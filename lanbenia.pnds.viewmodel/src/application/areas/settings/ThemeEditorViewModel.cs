using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.pnds.view.style.Themes;

namespace lanbenia.pnds.viewmodel.application.areas.settings
{
	/// <summary>
	/// ViewModel responsible for editing, applying, saving, creating and removing themes at runtime.
	/// Provides bindable collections, commands, and state tracking for the theme editor UI.
	/// </summary>
	public class ThemeEditorViewModel : ObservableRecipient
	{
		/// <summary>
		/// Starts on the globally current theme.
		/// </summary>
		private string _selectedTheme = Theme.CurrentTheme;
		private ThemeColorViewModel _selectedColor = null!;
		private string _themeEditName = string.Empty;
		private bool _hasChanges;
		private readonly List<ThemeColorViewModel> _colors = [];
		private RelayCommand<string> _selectColorCommand = null!;
		private RelayCommand _saveCommand = null!;
		private RelayCommand _newCommand = null!;
		private RelayCommand _removeCommand = null!;
		private RelayCommand _undoCommand = null!;

		/// <summary>
		/// Initializes a new instance of the <see cref="ThemeEditorViewModel"/> class.
		/// </summary>
		public ThemeEditorViewModel()
		{
			IsActive = true;

			// only if exist
			if (Themes.Contains(_selectedTheme))
			{
				LoadColors();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the current <see cref="Theme"/> has unsaved changes.
		/// </summary>
		public bool HasChanges
		{
			get => _hasChanges;
			set
			{
				_hasChanges = value;
				OnPropertyChanged("HasChanges");
				// AllowClose is derived from _hasChanges, so the two notifications are raised
				// together.
				OnPropertyChanged("AllowClose");
			}
		}

		/// <summary>
		/// Gets a value indicating whether changes can be safely closed.
		/// </summary>
		public bool AllowClose => !_hasChanges;

		/// <summary>
		/// Gets list of files names of all loaded themes from a directory.
		/// </summary>
		public List<string> Themes
		{
			get
			{
				// Makes sure that the theme list is up to date with new themes
				List<Theme> themes = Theme.LoadThemes();
				if (!themes.Select(theme => theme.Name).ToList().Contains(_selectedTheme))
				{
					SelectedTheme = themes.Select(theme => theme.Name).FirstOrDefault()!;
				}

				return themes.Select(theme => theme.Name).ToList();
			}
		}

		/// <summary>
		/// Gets or sets the selected theme.
		/// Setter applies theme and reloads the color list.
		/// </summary>
		public string SelectedTheme
		{
			get
			{
				// In case a theme was deleted, default to the first availible theme
				if (!Themes.Contains(_selectedTheme))
				{
					_selectedTheme = Themes.FirstOrDefault()!;
					OnPropertyChanged("SelectedTheme");
				}

				return _selectedTheme;
			}
			set
			{
				_selectedTheme = value;
				ThemeEditName = value;
				OnPropertyChanged("SelectedTheme");
				LoadColors();
				Theme.ApplyTheme(_selectedTheme);
				// Runs last so it clears the HasChanges that the ThemeEditName assignment set.
				HasChanges = false;
			}
		}

		/// <summary>
		/// Gets or sets the editable display name for the current <see cref="Theme"/>.
		/// </summary>
		public string ThemeEditName
		{
			get => _themeEditName;
			set
			{
				_themeEditName = value;
				HasChanges = true;
				OnPropertyChanged("ThemeEditName");
			}
		}

		/// <summary>
		/// Gets a collection of colors in the current theme.
		/// </summary>
		public ObservableCollection<ThemeColorViewModel> Colors
		{
			get
			{
				// Ensures we have the current theme
				Theme.LoadThemes();
				// Each read returns a new collection over the same items. Edits to a colour reach
				// _colors, but adding or removing entries does not.
				return new(_colors);
			}
		}

		/// <summary>
		/// Gets or sets the color currently being edited through dragging and related color controls.
		/// </summary>
		public ThemeColorViewModel SelectedColor
		{
			get => _selectedColor;
			set
			{
				// Add watcher to preview selected color in realtime.
				if (_selectedColor is not null)
				{
					_selectedColor.PropertyChanged -= SelectedColor_PropertyChanged;
				}
				_selectedColor = value;
				if (_selectedColor is not null)
				{
					_selectedColor.PropertyChanged += SelectedColor_PropertyChanged;
				}
				OnPropertyChanged("SelectedColor");
			}
		}

		private void SelectedColor_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			// Apply theme
			Theme tempTheme = CreateTempTheme();
			// Every colour edit applies an unsaved copy of the saved theme.
			HasChanges = true;
			Theme.ApplyTheme(tempTheme);
		}

		/// <summary>
		/// Create a temporary theme based on the current modifications
		/// </summary>
		/// <returns>The temporary theme holding the edited colors and name.</returns>
		private Theme CreateTempTheme()
		{
			// Single throws when the name matches no theme or more than one. Colours absent from
			// the editor keep their saved values.
			Theme tempTheme = Theme.LoadThemes().Single(t => t.Name == _selectedTheme);

			foreach (ThemeColorViewModel color in Colors)
			{
				tempTheme.Colors[color.Name] = color.Code;
			}

			// The edited name is carried over, so saving writes the theme under the new name.
			tempTheme.Name = ThemeEditName;

			return tempTheme;
		}

		public RelayCommand<string> SelectColorCommand
		{
			get =>
				_selectColorCommand ??= new(name =>
				{
					// An unknown name selects null; duplicate colour names throw.
					SelectedColor = Colors.SingleOrDefault(c => c.Name == name)!;
				});
			set => _selectColorCommand = value;
		}
		public RelayCommand SaveCommand
		{
			get => _saveCommand ??= new(() =>
			{

				// Save theme to a file and reapply on new name, if edited name the remove old file
				Theme tempTheme = CreateTempTheme()!;
				Theme.SaveTheme(tempTheme);
				// The old theme is deleted only after saving under the new name succeeds, and only
				// on a rename.
				if (ThemeEditName != SelectedTheme)
				{
					Theme.DeleteTheme(SelectedTheme);
				}
				OnPropertyChanged("Themes");
				// Switching reloads the saved colours and applies the saved theme.
				SelectedTheme = tempTheme.Name;
				HasChanges = false;

			});
			set => _saveCommand = value;
		}
		public RelayCommand NewCommand
		{
			get => _newCommand ??= new(() =>
			{
				Theme tempTheme = Theme.CreateTheme();
				OnPropertyChanged("Themes");
				SelectedTheme = tempTheme.Name;
			});
			set => _newCommand = value;
		}
		public RelayCommand RemoveCommand
		{
			get => _removeCommand ??= new(() =>
			{
				// Later reads of Themes or SelectedTheme fall back to the first remaining theme.
				Theme.DeleteTheme(_selectedTheme);
				OnPropertyChanged("Themes");
			});
			set => _removeCommand = value;
		}

		public RelayCommand UndoCommand
		{
			get => _undoCommand ??= new(() =>
			{
				// Re-assigning the same name reruns the setter, which reloads saved colours,
				// resets the edited name, reapplies the theme and clears HasChanges.
				SelectedTheme = _selectedTheme;
			});
			set => _undoCommand = value;
		}

		/// <summary>
		/// Loads color entries from the active theme into <see cref="Colors"/>.
		/// </summary>
		private void LoadColors()
		{
			// Reads through the SelectedTheme getter, so a deleted selection falls back first;
			// Single throws if no theme matches.
			Theme tempTheme = Theme.LoadThemes().Single(t => t.Name == SelectedTheme)!;

			_colors.Clear();
			foreach (KeyValuePair<string, string> color in tempTheme.Colors)
			{
				_colors.Add(new(color.Key, color.Value));
			}
			OnPropertyChanged("Colors");

			// Select the first color
			SelectedColor = Colors.FirstOrDefault()!;
		}
	}
}
