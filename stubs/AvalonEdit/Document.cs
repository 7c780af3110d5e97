// Replacement for the AvalonEdit package (ICSharpCode.AvalonEdit), which no registry here serves: the
// text document of the editor stand-in, with only the members that BellaDex and the view models call.
// It holds the text, replaces ranges of it, tells of each change, finds lines and carries a service
// container for editor extensions.
using System;
using System.ComponentModel.Design;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// Read access to a text.
    /// </summary>
    public interface ITextSource
    {
        string Text { get; }

        int TextLength { get; }

        char GetCharAt(int offset);
    }

    /// <summary>
    /// A range of a text.
    /// </summary>
    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }

        int EndOffset { get; }
    }

    /// <summary>
    /// A range given by its offset and length.
    /// </summary>
    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }

        public int Length { get; set; }

        public int EndOffset
        {
            get => StartOffset + Length;
            set => Length = value - StartOffset;
        }

        int ISegment.Offset => StartOffset;
    }

    /// <summary>
    /// One line of a document, its delimiter left out.
    /// </summary>
    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        public int LineNumber { get; }

        public int Offset { get; }

        public int Length { get; }

        public int EndOffset => Offset + Length;
    }

    /// <summary>
    /// What one change did: at Offset, RemovedText was replaced by InsertedText.
    /// </summary>
    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset;
            RemovedText = removedText;
            InsertedText = insertedText;
        }

        public int Offset { get; }

        public string RemovedText { get; }

        public string InsertedText { get; }

        public int RemovalLength => RemovedText.Length;

        public int InsertionLength => InsertedText.Length;
    }

    /// <summary>
    /// The text an editor shows and edits.
    /// </summary>
    public sealed class TextDocument : ITextSource
    {
        private readonly ServiceContainer services = new ServiceContainer();
        private string text = string.Empty;

        public TextDocument()
        {
        }

        public TextDocument(string initialText)
        {
            text = initialText ?? string.Empty;
        }

        /// <summary>Raised after each change, with what it changed.</summary>
        public event EventHandler<DocumentChangeEventArgs> Changed;

        /// <summary>Raised after each change of the text.</summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get => text;
            set => Replace(0, text.Length, value ?? string.Empty);
        }

        public int TextLength => text.Length;

        /// <summary>Holds the services that editor extensions register for this document.</summary>
        public IServiceProvider ServiceProvider => services;

        public int LineCount => GetLineByOffset(text.Length).LineNumber;

        public char GetCharAt(int offset) => text[offset];

        public void Replace(ISegment segment, string newText) => Replace(segment.Offset, segment.Length, newText);

        public void Replace(int offset, int length, string newText)
        {
            if (offset < 0 || length < 0 || offset + length > text.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }
            string removed = text.Substring(offset, length);
            if (removed == newText)
            {
                return;
            }
            text = text.Substring(0, offset) + newText + text.Substring(offset + length);
            Changed?.Invoke(this, new DocumentChangeEventArgs(offset, removed, newText));
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The line with the given number (1 is the first).</summary>
        public DocumentLine GetLineByNumber(int number)
        {
            int offset = 0;
            for (int line = 1; line < number; line++)
            {
                int next = text.IndexOf('\n', offset);
                if (next < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(number));
                }
                offset = next + 1;
            }
            return CreateLine(number, offset);
        }

        /// <summary>The line that holds the given offset.</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            int number = 1;
            int start = 0;
            for (int i = 0; i < offset && i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    number++;
                    start = i + 1;
                }
            }
            return CreateLine(number, start);
        }

        private DocumentLine CreateLine(int number, int start)
        {
            int end = text.IndexOf('\n', start);
            end = end < 0 ? text.Length : end;
            if (end > start && text[end - 1] == '\r')
            {
                end--;
            }
            return new DocumentLine(number, start, end - start);
        }
    }
}
