// Replacement for the AvalonEdit package (ICSharpCode.AvalonEdit), which no registry here serves: the
// completion window of the editor stand-in. It lists completion data below the caret; Enter, Tab,
// a double click or RequestInsertion lets the selected entry complete the text typed since the window
// opened, Escape closes it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// One entry of a completion list.
    /// </summary>
    public interface ICompletionData
    {
        ImageSource Image { get; }

        string Text { get; }

        object Content { get; }

        object Description { get; }

        double Priority { get; }

        /// <summary>Puts the entry into the text, replacing completionSegment.</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    /// <summary>
    /// The entries and the list box that shows them.
    /// </summary>
    public class CompletionList : ListBox
    {
        public CompletionList()
        {
            ItemsSource = CompletionData;
            DisplayMemberPath = nameof(ICompletionData.Text);
            MouseDoubleClick += (_, e) => RequestInsertion(e);
        }

        /// <summary>Raised when the selected entry is to be put into the text.</summary>
        public event EventHandler InsertionRequested;

        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();

        public void RequestInsertion(EventArgs e)
        {
            InsertionRequested?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A window under the caret with a CompletionList.
    /// </summary>
    public class CompletionWindow : Window
    {
        private readonly TextArea textArea;

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            StartOffset = EndOffset = textArea.Caret.Offset;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowActivated = false;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            MaxHeight = 300;
            Owner = GetWindow(textArea);
            CompletionList = new CompletionList();
            Content = CompletionList;
            CompletionList.InsertionRequested += (_, e) => Insert(e);
            textArea.TextBox.PreviewKeyDown += OnTextAreaKeyDown;
            textArea.TextEntered += OnTextEntered;
            Closed += (_, _) =>
            {
                textArea.TextBox.PreviewKeyDown -= OnTextAreaKeyDown;
                textArea.TextEntered -= OnTextEntered;
            };
            Loaded += (_, _) => PlaceAtCaret();
        }

        public CompletionList CompletionList { get; }

        /// <summary>Where the text the entry replaces starts.</summary>
        public int StartOffset { get; set; }

        /// <summary>Where the text the entry replaces ends; it grows as the user types on.</summary>
        public int EndOffset { get; set; }

        public new void Show()
        {
            if (CompletionList.SelectedIndex < 0 && CompletionList.Items.Count > 0)
            {
                CompletionList.SelectedIndex = 0;
            }
            base.Show();
        }

        private void PlaceAtCaret()
        {
            Rect caret = textArea.TextBox.GetRectFromCharacterIndex(textArea.Caret.Offset);
            if (caret.IsEmpty || PresentationSource.FromVisual(textArea.TextBox) == null)
            {
                return;
            }
            Point screen = textArea.TextBox.PointToScreen(caret.BottomLeft);
            Left = screen.X;
            Top = screen.Y;
        }

        private void OnTextEntered(object sender, TextCompositionEventArgs e)
        {
            EndOffset = textArea.Caret.Offset;
        }

        private void OnTextAreaKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    CompletionList.SelectedIndex = Math.Min(CompletionList.SelectedIndex + 1, CompletionList.Items.Count - 1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    CompletionList.SelectedIndex = Math.Max(CompletionList.SelectedIndex - 1, 0);
                    e.Handled = true;
                    break;
                case Key.Enter:
                case Key.Tab:
                    Insert(e);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    Close();
                    e.Handled = true;
                    break;
            }
        }

        private void Insert(EventArgs e)
        {
            ICompletionData item = CompletionList.SelectedItem as ICompletionData;
            if (item != null)
            {
                int end = Math.Max(StartOffset, Math.Min(EndOffset, textArea.Document.TextLength));
                item.Complete(textArea, new TextSegment { StartOffset = StartOffset, EndOffset = end }, e);
            }
            Close();
        }
    }
}
