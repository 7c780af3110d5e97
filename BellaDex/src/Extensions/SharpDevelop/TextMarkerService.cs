using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BellaDex.Extensions.SharpDevelop
{
    /// <summary>
    /// A mark on one line of the editor (a build error or warning), with the text its tooltip shows.
    /// </summary>
    public interface ITextMarker
    {
        int Line { get; }

        string ToolTip { get; }
    }

    /// <summary>
    /// Holds the marks of a document.
    /// </summary>
    public interface ITextMarkerService
    {
        IEnumerable<ITextMarker> TextMarkers { get; }

        void Remove(ITextMarker marker);
    }

    public class TextMarker : ITextMarker
    {
        public int Line { get; set; }

        public string ToolTip { get; set; }

        public Color MarkerColor { get; set; } = Colors.Red;

        /// <summary>
        /// The service that draws this mark.
        /// </summary>
        public ITextMarkerService Service { get; set; }
    }

    /// <summary>
    /// Draws a wavy underline under each marked line of a document.
    /// </summary>
    public class TextMarkerService : IBackgroundRenderer, IVisualLineTransformer, ITextMarkerService
    {
        private readonly TextDocument document;
        private readonly List<TextMarker> markers = new List<TextMarker>();

        public TextMarkerService(TextDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// A copy, so a caller may remove marks while going through it.
        /// </summary>
        public IEnumerable<ITextMarker> TextMarkers => markers.ToList();

        /// <summary>
        /// Adds a mark once; adding it again changes nothing.
        /// </summary>
        public void AddMarker(TextMarker marker)
        {
            if (!markers.Contains(marker))
            {
                markers.Add(marker);
            }
        }

        public void Remove(ITextMarker marker)
        {
            markers.Remove(marker as TextMarker);
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            foreach (TextMarker marker in markers)
            {
                if (marker.Line < 1 || marker.Line > document.LineCount)
                {
                    continue;
                }
                DocumentLine line = document.GetLineByNumber(marker.Line);
                Rect start = textView.GetCharacterRect(line.Offset);
                Rect end = textView.GetCharacterRect(line.EndOffset);
                if (start.IsEmpty || end.IsEmpty)
                {
                    continue;
                }
                var pen = new Pen(new SolidColorBrush(marker.MarkerColor), 1);
                var geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    double y = start.Bottom;
                    double right = System.Math.Max(end.Left, start.Left + 6);
                    context.BeginFigure(new Point(start.Left, y), false, false);
                    for (double x = start.Left + 2, up = -2; x <= right; x += 2, up = -up)
                    {
                        context.LineTo(new Point(x, y + up), true, false);
                    }
                }
                geometry.Freeze();
                drawingContext.DrawGeometry(null, pen, geometry);
            }
        }
    }
}
