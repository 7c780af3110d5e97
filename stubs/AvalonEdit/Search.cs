// Replacement for the AvalonEdit package (ICSharpCode.AvalonEdit), which no registry here serves: the
// search panel of the editor stand-in, with only the members that BellaDex calls. Ctrl+F opens a search
// box over the text area; Enter selects the next match (case-insensitive, from the caret on, wrapping
// round), Escape closes it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Search
{
    public class SearchPanel
    {
        private readonly TextArea textArea;
        private readonly Popup popup;
        private readonly TextBox searchBox = new TextBox { MinWidth = 160 };

        private SearchPanel(TextArea textArea)
        {
            this.textArea = textArea;
            popup = new Popup
            {
                Child = new Border { BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush, Background = SystemColors.WindowBrush, Child = searchBox },
                PlacementTarget = textArea,
                Placement = PlacementMode.Relative,
                StaysOpen = true
            };
            searchBox.KeyDown += OnSearchBoxKeyDown;
            textArea.CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, (_, _) => Open()));
        }

        private string SearchPattern => searchBox.Text;

        public static SearchPanel Install(TextArea textArea) => new SearchPanel(textArea);

        private void Open()
        {
            popup.HorizontalOffset = Math.Max(0, textArea.ActualWidth - 180);
            popup.IsOpen = true;
            searchBox.Focus();
            searchBox.SelectAll();
        }

        private void Close()
        {
            popup.IsOpen = false;
            textArea.TextBox.Focus();
        }

        /// <summary>
        /// Selects the next match after the selection, wrapping to the start; false when there is none.
        /// </summary>
        private bool FindNext()
        {
            TextBox box = textArea.TextBox;
            if (string.IsNullOrEmpty(SearchPattern))
            {
                return false;
            }
            int start = Math.Min(box.SelectionStart + box.SelectionLength, box.Text.Length);
            int found = box.Text.IndexOf(SearchPattern, start, StringComparison.OrdinalIgnoreCase);
            if (found < 0)
            {
                found = box.Text.IndexOf(SearchPattern, 0, StringComparison.OrdinalIgnoreCase);
            }
            if (found < 0)
            {
                return false;
            }
            box.Select(found, SearchPattern.Length);
            return true;
        }

        private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FindNext();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
