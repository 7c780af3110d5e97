/*
 * Turns object dictionary help topics into small HTML pages and reads text from them. A topic or
 * an index/subindex pair names a source file "OD_<index>_<subindex>.html" in the OD help folder.
 * LoadHelpTopicFromFile copies that page's single topic-content div into a fresh "_reduced.html"
 * file, and it rebuilds that file on every call. The string LoadHelpTopic returns the reduced
 * file's path, stores it in CurrentHelpInfo and keeps the earlier entries in History, which
 * HistoryMoveBack walks back through. GetOdDescription and the numeric LoadHelpTopic read the
 * reduced file's contents instead. UpdateHelpFile replaces the help zip from a stream.
 */
using CommunityToolkit.Mvvm.Messaging;
using HtmlAgilityPack;
using lanbenia.pnds.core;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.service.od;
using lanbenia.techbase.filesystem;
using lanbenia.wpfbase.converters;
using lanbenia.wpfbase.messages.galasoft;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.help;
/// <summary>
/// Holds one current help entry and a back-history list. The parsers built on OdHelpParser call
/// this service through the numeric LoadHelpTopic.
/// </summary>
public class HelpServiceAdvanced : IHelpService
{
    /// <summary>
    /// Topic strings such as "od_6040_00" are split on underscores.
    /// </summary>
    private readonly char[] _splitters = { '_' };

    /// <summary>
    /// Used only to look up whether an od item is private when a valid topic is loaded.
    /// </summary>
    private readonly IObjectDictionaryService _odService;
    /// <summary>
    /// Initializes a new instance of <see cref="HelpServiceAdvanced"/>.
    /// </summary>
    /// <param name="odService"></param>
    public HelpServiceAdvanced(IObjectDictionaryService odService)
    {
        _odService = odService;
    }

    /// <summary>
    /// Gets or sets the <see cref="HelpInfo"/> of the current help request.
    /// </summary>
    /// <value>The <see cref="HelpInfo"/> of the current help request.</value>
    public HelpInfo? CurrentHelpInfo { get; set; }

    /// <summary>
    /// Gets and sets if the most recent help should be refreshed automatically.
    /// </summary>
    /// <value>If the most recent help should be refreshed automatically.</value>
    public bool AutoRefreshHelp { get; set; } = true;

    /// <summary>
    /// Gets or sets the history of all <see cref="HelpInfo"/>.
    /// </summary>
    /// <value>The history of all <see cref="HelpInfo"/>.</value>
    public List<HelpInfo> History { get; set; } = new List<HelpInfo>();

    /// <inheritdoc />

    public string GetOdDescription(int index, int subindex = 0)
    {
        // Builds the file name parts as uppercase hex with fixed width, for example 0x6040 and 0
        // give "6040" and "00", so the file is OD_6040_00.html.
        string idx = index.ToString("X4");
        string sub = subindex.ToString("X2");
        // This regenerates the reduced page and returns its path, or an empty string when the
        // source page is missing or cannot be reduced.
        string path = LoadHelpTopicFromFile(idx, sub);
        if (File.Exists(path))
        {
            // Only the text under the Function or Description heading is returned, not the whole
            // page.
            return ExtractFunctionDescription(File.ReadAllText(path));
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the trimmed plain text of the first div that follows the first h2 whose text
    /// contains "Function". If no such h2 exists, it uses the first h2 containing "Description". It
    /// returns an empty string when there is no content, no matching heading or no following div,
    /// and also when parsing throws.
    /// </summary>
    private static string ExtractFunctionDescription(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return string.Empty;
        }

        try
        {
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(content);

            // Find the h2 containing "Function"
            HtmlNode? functionHeader = htmlDoc.DocumentNode.SelectSingleNode("//h2[contains(text(), 'Function')]");

            // If no "Function" header found, look for "Description"
            if (functionHeader == null)
            {
                functionHeader = htmlDoc.DocumentNode.SelectSingleNode("//h2[contains(text(), 'Description')]");
            }

            if (functionHeader == null)
            {
                return string.Empty;
            }

            // Get the next sibling div after the h2
            HtmlNode? descriptionDiv = functionHeader.SelectSingleNode("following-sibling::div[1]");

            if (descriptionDiv == null)
            {
                return string.Empty;
            }

            // Clean up and return the text content
            return descriptionDiv.InnerText.Trim();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error extracting function description");
            return string.Empty;
        }
    }

    /// <inheritdoc />
    public string HistoryMoveBack(Int32 count = 1)
    {
        // No history, no entries, or a step count below one leaves CurrentHelpInfo unchanged and
        // returns an empty string.
        if (History is null || History.Count == 0 || count < 1)
        {
            return string.Empty;
        }

        // Back to the first element
        if (count > History.Count)
        {
            // Asking to go back further than the history reaches lands on the oldest entry and
            // empties the history.
            CurrentHelpInfo = History[0];
            History.Clear();
            // Listeners receive the new current entry in a NotificationMessage tagged "HelpInfo",
            // so the help view can refresh.
            WeakReferenceMessenger.Default.Send(new NotificationMessage<HelpInfo>(CurrentHelpInfo, "HelpInfo"));

            return CurrentHelpInfo.Content;
        }

        // With history [A, B, C] and count 1, index is 2, so C becomes current and is removed,
        // which leaves [A, B]. With count 3, index is 0, so A becomes current and the history is
        // emptied.
        int index = History.Count - count;
        CurrentHelpInfo = History[index];

        // Remove all elements after index
        while (History.Count > index)
        {
            // Trims from the end until only the entries before the new current one remain.
            History.RemoveAt(History.Count - 1);
        }

        WeakReferenceMessenger.Default.Send(new NotificationMessage<HelpInfo>(CurrentHelpInfo, "HelpInfo"));

        return CurrentHelpInfo.Content;
    }

    /// <inheritdoc />
    public string LoadHelpTopic(string topic)
    {
        bool parse = true;

        // Accepted topics split into exactly three non-empty parts, and the first part only has to
        // start with "od" in any case. For example, "OD_1A00_01" gives "od", "1a00" and "01".
        if (topic.StartsWith("od", StringComparison.OrdinalIgnoreCase) &&
            topic.ToLower().Split(_splitters, StringSplitOptions.RemoveEmptyEntries).Length == 3)
        {
            string[] topics = topic.ToLower().Split(_splitters, StringSplitOptions.RemoveEmptyEntries);

            // Each hex part is prefixed with "0x", converted back by IntToHexConverter, turned
            // into text and parsed as an integer. If either step fails, parse becomes false.
            parse &= Int32.TryParse(
                new IntToHexConverter().ConvertBack(
                    "0x" + topics[1], typeof(Int32), null, CultureInfo.InvariantCulture).ToString(),
                NumberStyles.Integer, CultureInfo.InvariantCulture,
                out Int32 index);

            parse &= Int32.TryParse(
                new IntToHexConverter().ConvertBack(
                    "0x" + topics[2], typeof(Int32), null, CultureInfo.InvariantCulture).ToString(),
                NumberStyles.Integer, CultureInfo.InvariantCulture,
                out Int32 subindex);

            // The raw, lower-cased hex text is used for the file name rather than the parsed
            // numbers.
            string sIndex = topics[1];
            string sSubindex = topics[2];

            // The previous entry is pushed onto History before it is replaced, even when the new
            // topic fails to parse, so HistoryMoveBack can return to it.
            if (CurrentHelpInfo is not null)
            {
                History.Add(CurrentHelpInfo);
            }


            // A failed parse still yields a HelpInfo marked as non-od help, whose Content is a
            // message naming the topic and not a file path.
            if (!parse)
            {
                CurrentHelpInfo = new HelpInfo
                {
                    IsOdHelpInformation = false,
                    OdIndex = index,
                    OdSubIndex = subindex,
                    IsPrivate = false,
                    Content = "Invalid help topic request " + topic + "."
                };
            }
            else
            {
                // The index is narrowed to ushort and the subindex to byte for the privacy lookup.
                // Content is the reduced page path, or empty if no page could be built.
                CurrentHelpInfo = new HelpInfo()
                {
                    IsOdHelpInformation = true,
                    OdIndex = index,
                    OdSubIndex = subindex,
                    IsPrivate = _odService.IsOdItemPrivate((ushort)index, (byte)subindex),
                    Content = LoadHelpTopicFromFile(sIndex, sSubindex)
                };
            }

            return CurrentHelpInfo.Content;
        }

        // A topic that does not match the od pattern clears the current entry and leaves History
        // as it was.
        CurrentHelpInfo = null;
        return string.Empty;
    }

    /// <inheritdoc />
    public string LoadHelpTopic(int index, int subindex)
    {
        // The converter output has its "0x" prefix removed so the parts match the file naming
        // pattern.
        string hex_idx = new IntToHexConverter().Convert(
            index, typeof(string), null, CultureInfo.InvariantCulture).ToString().Replace("0x", "");
        string hex_subidx = new IntToHexConverter().Convert(
            subindex, typeof(int), null, CultureInfo.InvariantCulture).ToString().Replace("0x", "");

        // Unlike the string overload, this returns the reduced page's HTML text, which the
        // OdHelpParser descendants parse. It does not touch CurrentHelpInfo or History.
        string fname = LoadHelpTopicFromFile(hex_idx, hex_subidx);
        if (!string.IsNullOrEmpty(fname) && File.Exists(fname))
        {
            return File.ReadAllText(fname);
        }
        else
        {
            return string.Empty;
        }
    }

    private static string LoadHelpTopicFromFile(string index, string subindex)
    {
        // The source page and its reduced copy sit side by side in the OD help content folder.
        string htmlPath = System.IO.Path.Combine(AppConfig.Paths.HelpContentOdFolder, $"OD_{index}_{subindex}.html");
        string htmlPathReduced = System.IO.Path.Combine(AppConfig.Paths.HelpContentOdFolder, $"OD_{index}_{subindex}_reduced.html");
        // An existing reduced file is deleted so that the copy is always rebuilt from the current
        // source page.
        if (System.IO.File.Exists(htmlPathReduced))
        {
            try
            {
                System.IO.File.Delete(htmlPathReduced);
            }
            catch
            {
                // If the old reduced file cannot be deleted, for example because it is still open,
                // its path is returned as is and no new copy is built.
                Log.Warning("Cannot create new release of reduced file, returning existing file.");
                return htmlPathReduced;
            }
        }
        if (ReduceHelpFile(htmlPath, htmlPathReduced))
        {
            return htmlPathReduced;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Writes a page that keeps all children of the source head and places the one div whose class
    /// contains "wh_topic_content body" inside a new body. It returns false when the source file is
    /// missing, and also when zero or several such divs exist; those cases throw, and the exception
    /// is caught and logged here.
    /// </summary>
    private static bool ReduceHelpFile(string odhelpfilepath, string odhelpfilereducedpath)
    {
        try
        {
            if (!File.Exists(odhelpfilepath))
            {
                return false;
            }

            // Load the HTML from a file
            string content = File.ReadAllText(odhelpfilepath);
            var document = new HtmlDocument();
            document.LoadHtml(content);

            // Select the div element(s) with the matching class
            HtmlNodeCollection targetNodes = document.DocumentNode.SelectNodes("//div[contains(@class, 'wh_topic_content body')]");

            // The class check is a substring match on the whole class attribute, so the two class
            // names must appear in this order, separated by one space.
            if (targetNodes == null || targetNodes.Count == 0)
            {
                throw new InvalidOperationException("No div with class 'wh_topic_content body' found.");
            }

            if (targetNodes.Count > 1)
            {
                throw new InvalidOperationException("Multiple divs with class 'wh_topic_content body' found.");
            }

            HtmlNode targetNode = targetNodes[0];

            // Create a new HTML document
            var newDocument = new HtmlDocument();

            // Create the root html node
            HtmlNode htmlNode = newDocument.CreateElement("html");

            // Create the head node and add all head elements
            HtmlNode headNode = newDocument.CreateElement("head");
            HtmlNodeCollection headNodes = document.DocumentNode.SelectNodes("//head/*");
            if (headNodes != null)
            {
                foreach (HtmlNode element in headNodes)
                {
                    // Head elements are cloned so that styles and scripts are kept in the new
                    // document.
                    headNode.AppendChild(element.Clone());
                }
            }

            // Create the body node and add the selected div
            HtmlNode bodyNode = newDocument.CreateElement("body");
            bodyNode.AppendChild(targetNode);

            // Assemble the new document structure
            htmlNode.AppendChild(headNode);
            htmlNode.AppendChild(bodyNode);
            newDocument.DocumentNode.AppendChild(htmlNode);

            // Save the new document to a file
            newDocument.Save(odhelpfilereducedpath);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error reducing help file");
            return false;
        }
    }


    /// <summary>
    /// Copies the stream into "&lt;zip path&gt;.tmp" and closes that file before moving it over the
    /// help zip. The old zip is only replaced once the whole download has been written. The input
    /// stream is not disposed here.
    /// </summary>
    public async Task UpdateHelpFile(Stream stream)
    {
        string tempFilePath = AppConfig.Paths.HelpZipFilePath + ".tmp";
        using (FileStream outputFileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
        {
            await stream.CopyToAsync(outputFileStream);
        }
        // Overwrite is true, so an existing help zip is replaced.
        File.Move(tempFilePath, AppConfig.Paths.HelpZipFilePath, true);
    }
}
