using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace lanbenia.pnds.service.help
{
    /// <summary>
    /// Parses the help page of Index/SubIndex lazily. Subclasses register content property names
    /// and implement ParseHtmlElements. Results are cached until any setting changes.
    /// </summary>
    public abstract class OdHelpParser : IOdHelpParser
    {

        #region Fields

        private readonly IHelpService _helpService;

        /// <summary>
        /// Keys are the registered property names. Values are the parse results, null until parsed
        /// or when nothing was found.
        /// </summary>
        private Dictionary<string, object?>? contentProperties;

        /// <summary>
        /// True while the cached values match the current settings.
        /// </summary>
        private volatile bool contentParsed = false;

        /// <summary>
        /// The element, whose content should be parsed.
        /// </summary>
        protected string parsedElement = "span";

        /// <summary>
        /// The attribute, which specifies the section of the html element
        /// that should be parsed.
        /// </summary>
        protected string parsedAttribute = "id";

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the element, whose content should be parsed.
        /// </summary>
        /// <value>The element, whose content should be parsed.</value>
        public String ParsedElement
        {
            get => parsedElement;
            set
            {
                SetProperty(ref parsedElement, value);
            }
        }

        /// <summary>
        /// Gets or sets the attribute, which specifies the section of the html element
        /// that should be parsed.
        /// </summary>
        /// <value>The attribute, which specifies the section of the html element that should be parsed.</value>
        public String ParsedAttribute
        {
            get => parsedAttribute;
            set
            {
                SetProperty(ref parsedAttribute, value);
            }
        }

        /// <summary>
        /// The result of the parsing process.
        /// </summary>
        protected string? parsedValue;


        /// <summary>
        /// Gets or sets the result of the parsing process, if employed on its own.
        /// </summary>
        /// <value>The result of the parsing process, if employed on its own.</value>
        public String? ParsedValue
        {
            get => parsedValue;
            set
            {
                // Like every setter here, this resets the parsed content as well.
                SetProperty(ref parsedValue, value);
            }
        }

        /// <summary>
        /// The od index of the od item, utilizing the help.
        /// </summary>
        protected ushort index;

        /// <summary>
        /// The od sub index of the od item, utilizing the help.
        /// </summary>
        protected byte subIndex;

        /// <summary>
        /// Gets or sets the od index of the od item, utilizing the od help.
        /// </summary>
        /// <value>The od index of the od item, utilizing the od help.</value>
        public UInt16 Index
        {
            get => index;
            set
            {
                SetProperty(ref index, value);
            }
        }

        /// <summary>
        /// Gets or sets the od sub index of the od item, utilizing the od help.
        /// </summary>
        /// <value>The od sub index of the od item, utilizing the od help.</value>
        public byte SubIndex
        {
            get => subIndex;
            set
            {
                SetProperty(ref subIndex, value);
            }
        }

        #endregion

        #region Constructors

        public OdHelpParser(IHelpService helpService)
        {
            _helpService = helpService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parses the help topic, which is specified by <see cref="Index"/>
        /// and <see cref="SubIndex"/>.
        /// </summary>

        public void ParseHelp()
        {
            // Parses eagerly. Does nothing if the content is already parsed or no property is
            // registered.
            if (!contentParsed)
            {
                if ((this.contentProperties is not null) &&
                    (this.contentProperties.Count > 0))
                {
                    ParseContent();
                }
            }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Sets the specified field with the specified value and raises change notifications.
        /// </summary>
        /// <typeparam name="T">The property type.</typeparam>
        /// <param name="field">A reference property.</param>
        /// <param name="value">The new value.</param>
        protected bool SetProperty<T>(ref T field, T value)
        {

            // Setting an equal value keeps the cache.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            // Only the parse cache is reset here; no change event is raised.
            PropertyChanging();
            field = value;

            return true;
        }

        /// <summary>
        /// Marks the parsed content as outdated and resets the values
        /// of all registered content properties.
        /// </summary>
        protected void PropertyChanging()
        {
            contentParsed = false;

            if ((contentProperties is not null) && (contentProperties.Count > 0))
            {
                // The names are copied before Clear, so the registrations survive while every
                // value goes back to null.
                var propertyNames = new List<string>(contentProperties.Keys);
                contentProperties.Clear();
                foreach (string propertyName in propertyNames)
                {
                    contentProperties.Add(propertyName, null);
                }
            }
        }

        /// <summary>
        /// Registers the specified property name as content property.
        /// </summary>
        /// <param name="propertyName">The property name to register.</param>
        protected void RegisterContentProperty(string propertyName)
        {
            if (contentProperties is null)
            {
                // Created on first registration. Until then every content getter returns null and
                // ParseHelp does nothing.
                contentProperties = [];
            }

            // The indexer makes registering a name twice harmless.
            contentProperties[propertyName] = null;
        }

        /// <summary>
        /// Returns the value of the specified content property.
        /// </summary>
        /// <param name="propertyName">The content property name.</param>
        /// <returns>The value of the content property.</returns>
        protected object? GetContentProperty([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName lets a getter call this without an argument and look up its own
            // name.
            if (!string.IsNullOrEmpty(propertyName) && (contentProperties is not null) && (contentProperties.Count > 0))
            {
                if (!contentParsed)
                {
                    // The first read parses every registered property at once. If parsing throws,
                    // the flag stays false and the next read loads the page again.
                    ParseContent();
                }

                // Names that were never registered return null.
                if (contentProperties.TryGetValue(propertyName, out object? value))
                {
                    return value;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Parses the html content of the help topic.
        /// </summary>

        protected void ParseContent()
        {
            if (!contentParsed)
            {
                if ((contentProperties is not null) && (contentProperties.Count > 0))
                {
                    try
                    {
                        // An empty page makes CreateHtmlDocumentFromString throw. The exception is
                        // logged, the values stay null, and each later read retries.
                        var helprxcontent = _helpService.LoadHelpTopic(index, subIndex);
                        HtmlDocument htmlDocument = CreateHtmlDocumentFromString(helprxcontent);
                        ParseHtmlDocument(htmlDocument);
                    }
                    catch (Exception e)
                    {
                        Serilog.Log.Error(e, "Error parsing CHM document");
                    }
                }
            }
        }



        /// <summary>
        /// Parses the specified html document and stores the values of all
        /// registered content properties.
        /// </summary>
        /// <param name="htmlDocument">An html document, which provides the content for an html help parser.</param>
        protected void ParseHtmlDocument(HtmlDocument htmlDocument)
        {
            if ((contentProperties is not null) && (contentProperties.Count > 0))
            {
                HtmlElementCollection? htmlElements = htmlDocument.GetElementsByTagName(this.ParsedElement);
                // With no element of ParsedElement in the page, the values stay null.
                if (htmlElements is not null && htmlElements.Count > 0)
                {
                    // A snapshot of the keys is iterated, so assigning values never touches the
                    // collection being enumerated.
                    foreach (string propertyName in new List<string>(contentProperties.Keys))
                    {
                        contentProperties[propertyName] = ParseHtmlElements(htmlElements, propertyName);
                    }
                }

                // Set even when no elements were found, so there is no retry until a setting
                // changes.
                contentParsed = true;
            }
        }

        /// <summary>
        /// Parses the specified html elements and returns the value
        /// of the property.
        /// </summary>
        /// <param name="htmlElements">The html elements to parse.</param>
        /// <param name="propertyName">The property name to parse.</param>
        /// <returns>The value for the specified property.</returns>
        protected abstract Object? ParseHtmlElements(HtmlElementCollection htmlElements, String propertyName);

        /// <summary>
        /// Replaces any number of static characters in a specified string by another one.
        /// </summary>
        /// <param name="source">The string being subjected to manipulation.</param>
        /// <param name="chars">The array of unicode characters to be substituted.</param>
        /// <param name="replacement">The new (single) unicode character that replaces the old ones.</param>
        /// <returns>A string with any number of characters substituted by a new one.</returns>
        protected static string ReplaceCharacters(string source, char[] chars, char replacement)
        {
            // Convert the string into a unicode character array.
            char[] contentarr = source.ToCharArray();

            // Determine the length of this array.
            int arrlength = contentarr.Length;

            // Substitute each character.
            for (int i = 0; i < arrlength; i++)
            {
                // Every character found in chars is replaced: "a-b_c" with '-' and '_' replaced by
                // ' ' gives "a b c". An empty chars array leaves the source unchanged.
                if (Array.IndexOf(chars, contentarr[i]) >= 0)
                {
                    contentarr[i] = replacement;
                }
            }

            // Return the result.
            return new String(contentarr);
        }

        /// <summary>
        /// Builds a DOM through a WinForms WebBrowser control, which must be created on an STA
        /// thread. The call returns only once the control reports Complete.
        /// </summary>
        protected HtmlDocument CreateHtmlDocumentFromString(string htmlContent)
        {
            if (string.IsNullOrEmpty(htmlContent))
            {
                throw new ArgumentException("HTML content cannot be null or empty.", nameof(htmlContent));
            }

            // Create a temporary WebBrowser control
            WebBrowser webBrowser = new WebBrowser
            {
                ScriptErrorsSuppressed = true // Suppress script errors to avoid pop-ups from invalid scripts
            };

            // Loading happens asynchronously after this assignment, hence the wait below.
            webBrowser.DocumentText = htmlContent;

            // Wait for the document to be fully loaded
            while (webBrowser.ReadyState != WebBrowserReadyState.Complete)
            {
                // Pumps the message queue so loading can progress. Other queued UI events can run
                // re-entrantly during the wait.
                System.Windows.Forms.Application.DoEvents(); // Allow the WebBrowser to process the document
            }

            // Return the loaded HtmlDocument
            return webBrowser.Document;
        }
    }
}
