using lanbenia.wpfbase.converters;
using System.Globalization;

namespace lanbenia.pnds.service.help
{
    /// <summary>
    /// Stores information about a help request.
    /// </summary>
    public class HelpInfo
    {
        /// <summary>
        /// The od index of the related od item, requesting help.
        /// </summary>
        public int OdIndex { get; set; }

        /// <summary>
        /// the sub index of the related od item, requesting help.
        /// </summary>
        public int OdSubIndex { get; set; }

        /// <summary>
        /// Gets the od index of the options item, requesting help, as a hex string.
        /// </summary>
        /// <value>The od index of the options item, requesting help, as a hex string.</value>
        public string OdIndexHex
        {
            get
            {
                // A new converter is created on every read, so a changed OdIndex shows up
                // immediately.
                return new IntToHexConverter().Convert(OdIndex, typeof(string), null, CultureInfo.InvariantCulture).ToString();
            }
        }

        /// <summary>
        /// Gets the od sub index of the options item, requesting help, as a hex string.
        /// </summary>
        /// <value>The od sub index of the options item, requesting help, as a hex string.</value>
        public string OdSubIndexHex
        {
            get
            {
                return new IntToHexConverter().Convert(OdSubIndex, typeof(string), null, CultureInfo.InvariantCulture).ToString();
            }
        }

        /// <summary>
        /// True if the <see cref="HelpInfo"/> contains od help, otherwise false.
        /// </summary>
        public bool IsOdHelpInformation { get; set; } = true;

        /// <summary>
        /// True if the od item is private, otherwise false.
        /// </summary>
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Gets the caption for help about message boxes.
        /// </summary>
        /// <value>The caption for help about message boxes.</value>
        public string Caption
        {
            get
            {
                // The tabs line the two values up in a message box. The second line starts with
                // three tabs so "Sub Index" sits under "Index".
                return "Current Object: \t\t" +
                    "Index: \t\t" + OdIndexHex + "\r\n" +
                    "\t\t\t" + "Sub Index: \t" + OdSubIndexHex;
            }
        }

        /// <summary>
        /// For a topic request, the file path of the reduced help page of the od item (the help
        /// view navigates to it), or an empty string when no page could be built; for an invalid
        /// topic request, a short text naming the request.
        /// </summary>
        public string Content { get; set; } = string.Empty;
    }
}
