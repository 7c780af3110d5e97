// Replacement for the Mammoth package (.docx to HTML), which is not served here. It has only what
// lanbenia.pnds.service's DocumentViewerService calls: new DocumentConverter(), ConvertToHtml(path)
// and the result's Value. It reads the document with the served package DocumentFormat.OpenXml and
// writes its paragraphs as HTML: heading styles as <h1>..<h6>, other paragraphs as <p>, bold and
// italic runs as <strong> and <em>, text escaped.
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Net;
using System.Text;

namespace Mammoth
{
    /// <summary>
    /// Converts a Word document into HTML.
    /// </summary>
    public class DocumentConverter
    {
        /// <summary>
        /// Reads the .docx file at the path and returns its body as HTML.
        /// </summary>
        public Result<string> ConvertToHtml(string path)
        {
            var html = new StringBuilder();
            using (WordprocessingDocument document = WordprocessingDocument.Open(path, false))
            {
                Body body = document.MainDocumentPart?.Document?.Body;
                if (body != null)
                {
                    foreach (Paragraph paragraph in body.Descendants<Paragraph>())
                    {
                        string tag = TagOf(paragraph);
                        html.Append('<').Append(tag).Append('>');
                        foreach (Run run in paragraph.Descendants<Run>())
                        {
                            AppendRun(html, run);
                        }

                        html.Append("</").Append(tag).Append('>');
                    }
                }
            }

            return new Result<string>(html.ToString());
        }

        /// <summary>
        /// "Heading1".."Heading6" (also "heading 1") give h1..h6, all else p.
        /// </summary>
        private static string TagOf(Paragraph paragraph)
        {
            string style = paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? string.Empty;
            style = style.Replace(" ", string.Empty);
            if (style.StartsWith("Heading", System.StringComparison.OrdinalIgnoreCase)
                && int.TryParse(style.Substring("Heading".Length), out int level)
                && level >= 1 && level <= 6)
            {
                return "h" + level;
            }

            return "p";
        }

        private static void AppendRun(StringBuilder html, Run run)
        {
            string text = WebUtility.HtmlEncode(string.Concat(run.Elements<Text>().Select(t => t.Text)));
            if (text.Length == 0)
            {
                return;
            }

            bool bold = run.RunProperties?.Bold != null && IsOn(run.RunProperties.Bold.Val);
            bool italic = run.RunProperties?.Italic != null && IsOn(run.RunProperties.Italic.Val);
            if (bold) html.Append("<strong>");
            if (italic) html.Append("<em>");
            html.Append(text);
            if (italic) html.Append("</em>");
            if (bold) html.Append("</strong>");
        }

        /// <summary>
        /// An on/off property without a value counts as on.
        /// </summary>
        private static bool IsOn(DocumentFormat.OpenXml.OnOffValue value) => value == null || value.Value;
    }
}
