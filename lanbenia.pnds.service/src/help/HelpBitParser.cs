using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Net;

namespace lanbenia.pnds.service.help
{
    /// <summary>
    /// A <see cref="OdHelpParser"/> decendant, that parses descriptions
    /// of an bitfield of the help topic.
    /// </summary>
    public class HelpBitParser : OdHelpParser, IHelpBitParser
    {
        #region Fields

        /// <summary>
        /// The bitfield index, the descriptions should be parsed.
        /// </summary>
        protected byte bitIndex;

        /// <summary>
        /// The label to use if the bit is false.
        /// </summary>
        protected Object? falseBitLabel;

        /// <summary>
        /// The label to use if the bit is true.
        /// </summary>
        protected Object? trueBitLabel;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the bitfield index, the description should be parsed.
        /// </summary>
        /// <value>The bitfield index, the descriptions should be parsed.</value>
        public Byte BitIndex
        {
            get => bitIndex;
            set
            {
                // Changing the bit goes through SetProperty, which clears all cached labels so
                // they are parsed again.
                SetProperty(ref bitIndex, value);
            }
        }

        /// <summary>
        /// Gets the description of the bitfield.
        /// </summary>
        /// <value>The description of the bitfield.</value>
        public String? BitDescription
        {
            get
            {
                // GetContentProperty receives the property name through CallerMemberName, so it
                // must match the string registered in the constructor.
                return GetContentProperty() as String;
            }
        }

        /// <summary>
        /// Gets the label to use if the bit is 0.
        /// </summary>
        /// <value>The label to use if the bit is 0.</value>
        public String? FalseBitLabel
        {
            get
            {
                return GetContentProperty() as String;
            }
        }

        /// <summary>
        /// Gets the label to use if the bit is 1.
        /// </summary>
        /// <value>The label to use if the bit is 1.</value>
        public String? TrueBitLabel
        {
            get
            {
                return GetContentProperty() as String;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="HelpBitParser"/>.
        /// </summary>
        /// <param name="helpService"></param>
        public HelpBitParser(IHelpService helpService)
            : base(helpService)
        {
            // All three are filled by one parse on first access. Renaming a property requires
            // changing this string and the branch in ParseHtmlElements.
            RegisterContentProperty("BitDescription");
            RegisterContentProperty("FalseBitLabel");
            RegisterContentProperty("TrueBitLabel");
        }

        /// <summary>
        /// Parses the specified html elements and returns the value
        /// of the property.
        /// </summary>
        /// <param name="htmlElements">The html elements to parse.</param>
        /// <param name="propertyName">The property name to parse.</param>
        /// <returns>The value for the specified property.</returns>
        protected override Object? ParseHtmlElements(HtmlElementCollection htmlElements, String propertyName)
        {
            String expr;

            if (propertyName == "BitDescription")
            {
                // Index is uppercase hex without padding, SubIndex is two decimal digits, and the
                // bit is decimal. Index 0x2010, SubIndex 1, bit 3 gives "OD_2010_01__BM_D_3" and,
                // for the false label, "OD_2010_01__BM_D_F_3".
                expr = $"OD_{Index:X}_{SubIndex:D2}__BM_D_{BitIndex}";
            }
            else if (propertyName == "FalseBitLabel")
            {
                expr = $"OD_{Index:X}_{SubIndex:D2}__BM_D_F_{BitIndex}";
            }
            else if (propertyName == "TrueBitLabel")
            {
                expr = $"OD_{Index:X}_{SubIndex:D2}__BM_D_T_{BitIndex}";
            }
            else
            {
                // Names that were never registered get no value.
                return null;
            }

            // The first element whose attribute matches wins.
            string attribute = ParsedAttribute;
            foreach (HtmlElement element in htmlElements)
            {
                if (element.GetAttribute(attribute).Equals(expr))
                {

                    // Tags are removed before entities are decoded, so encoded text such as
                    // "&lt;b&gt;" stays as literal "<b>" instead of being removed as markup.
                    // "(>|$)" also removes an unclosed tag at the end. Tabs and line breaks are
                    // deleted, not turned into spaces. Each pass has a 100 ms limit, and a timeout
                    // throws an exception that ParseContent logs.
                    return Regex.Replace(
                        WebUtility.HtmlDecode(
                          Regex.Replace(
                            element.InnerHtml,
                            "<[^>]*(>|$)",
                            string.Empty,
                            RegexOptions.None,
                            TimeSpan.FromMilliseconds(100))
                          ),
                        @"\t|\n|\r",
                        string.Empty,
                         RegexOptions.None,
                        TimeSpan.FromMilliseconds(100));
                }

            }

            return null;
        }
    }
}
