// Replacement for the AvalonEdit package (ICSharpCode.AvalonEdit), which no registry here serves: the
// folding manager of the editor stand-in, with only the members that BellaDex calls. It keeps the
// foldable sections of a text area's document as a folding strategy computes them; the stand-in's
// TextBox shows all text, so sections are kept (with their folded state) but not collapsed on screen.
using System;
using System.Collections.Generic;
using System.Linq;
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

        public string Name { get; set; }

        public bool DefaultClosed { get; set; }

        int ISegment.Offset => StartOffset;

        int ISegment.Length => EndOffset - StartOffset;
    }

    /// <summary>
    /// A section the manager holds.
    /// </summary>
    public class FoldingSection
    {
        internal FoldingSection(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; }

        public int EndOffset { get; }

        public string Title { get; set; }

        public bool IsFolded { get; set; }
    }

    /// <summary>
    /// Holds the foldable sections of one text area.
    /// </summary>
    public class FoldingManager
    {
        private static readonly Dictionary<TextArea, FoldingManager> Installed = new Dictionary<TextArea, FoldingManager>();
        private readonly TextArea textArea;
        private List<FoldingSection> foldings = new List<FoldingSection>();

        private FoldingManager(TextArea textArea)
        {
            this.textArea = textArea;
        }

        public IEnumerable<FoldingSection> AllFoldings => foldings;

        /// <summary>
        /// Offset of the first parse error from the last update, -1 when there was none.
        /// </summary>
        public int FirstErrorOffset { get; private set; } = -1;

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
        /// Replaces the sections by new ones (sorted by start offset); a section that stays keeps its
        /// folded state.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            var updated = new List<FoldingSection>();
            int previousStart = -1;
            foreach (NewFolding folding in newFoldings)
            {
                if (folding.StartOffset < previousStart)
                {
                    throw new ArgumentException("The foldings must be sorted by start offset.");
                }
                previousStart = folding.StartOffset;
                FoldingSection old = foldings.FirstOrDefault(f => f.StartOffset == folding.StartOffset && f.EndOffset == folding.EndOffset);
                updated.Add(new FoldingSection(folding.StartOffset, folding.EndOffset)
                {
                    Title = folding.Name,
                    IsFolded = old?.IsFolded ?? folding.DefaultClosed
                });
            }
            foldings = updated;
            FirstErrorOffset = firstErrorOffset;
        }
    }
}
