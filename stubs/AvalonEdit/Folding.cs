// Replacement for the AvalonEdit package (ICSharpCode.AvalonEdit), which no registry here serves: the
// folding manager of the editor stand-in, with only the members that BellaDex calls. It keeps the
// foldable sections of a text area's document as a folding strategy computes them; the stand-in's
// TextBox shows all text, so sections are kept but not collapsed on screen.
using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// A section a folding strategy found: from StartOffset to EndOffset.
    /// </summary>
    public class NewFolding : ISegment
    {
        public NewFolding()
        {
        }

        public NewFolding(int start, int end)
        {
            if (end < start)
            {
                throw new ArgumentException("The end offset lies before the start offset.");
            }
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }

        int ISegment.Offset => StartOffset;

        int ISegment.Length => EndOffset - StartOffset;
    }

    /// <summary>
    /// Holds the foldable sections of one text area.
    /// </summary>
    public class FoldingManager
    {
        private static readonly Dictionary<TextArea, FoldingManager> Installed = new Dictionary<TextArea, FoldingManager>();
        private readonly TextArea textArea;
        private List<NewFolding> foldings = new List<NewFolding>();

        private FoldingManager(TextArea textArea)
        {
            this.textArea = textArea;
        }

        /// <summary>
        /// Gives the text area a manager, replacing one it had.
        /// </summary>
        public static FoldingManager Install(TextArea textArea)
        {
            var manager = new FoldingManager(textArea);
            Installed[textArea] = manager;
            return manager;
        }

        public static void Uninstall(FoldingManager manager)
        {
            if (Installed.TryGetValue(manager.textArea, out FoldingManager installed) && installed == manager)
            {
                Installed.Remove(manager.textArea);
            }
            manager.foldings.Clear();
        }

        /// <summary>
        /// Replaces the sections by new ones (sorted by start offset).
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            var updated = new List<NewFolding>();
            int previousStart = -1;
            foreach (NewFolding folding in newFoldings)
            {
                if (folding.StartOffset < previousStart)
                {
                    throw new ArgumentException("The foldings must be sorted by start offset.");
                }
                previousStart = folding.StartOffset;
                updated.Add(folding);
            }
            foldings = updated;
        }
    }
}
