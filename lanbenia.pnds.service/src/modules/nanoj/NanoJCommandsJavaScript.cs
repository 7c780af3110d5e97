/*
 * Builds JavaScript call statements as strings for editor functions such as setTabText,
 * addMarkerToTab and changeTheme. Each text value is escaped by GetForJS_ValidPath and placed
 * inside a backtick template literal. Collections become JS array literals through the two array
 * builders. The collection methods send parallel arrays, one per property and in the same order,
 * so the script side can match them up by index. Most methods return an empty string instead of a
 * statement when their input is null or fails a check, so callers get either a complete call or
 * nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.service.modules.nanoj
{
    public static class NanoJCommandsJavaScript
    {
        /// <summary>
        /// Backslashes are escaped first, so the backslashes added later for backtick and "${" are
        /// not doubled again. For example, C:\a`b becomes C:\\a\`b, which keeps its meaning inside
        /// a template literal. Null and empty input both give an empty string.
        /// </summary>
        public static string GetForJS_ValidPath(string inputStr)
        {
            if (String.IsNullOrEmpty(inputStr))
            {
                return String.Empty;
            }
            else
            {
                return inputStr.Replace(@"\", @"\\").Replace("`", @"\`").Replace("${", @"\${");
            }
        }
        /// <summary>
        /// Turns {1,2,3} into "[1,2,3]" by adding each item with a trailing comma and then cutting
        /// the last comma. An empty sequence gives "" rather than "[]".
        /// </summary>
        public static string GetForJS_ValidNumberArray(System.Collections.Generic.IEnumerable<int> inputList)
        {
            if(inputList == null)
            {
                return String.Empty;
            }
            string returnStr = String.Empty;
            int length = inputList.Count();
            if(length >= 1)
            {
                returnStr += "[";
                foreach(var item in inputList)
                {
                    returnStr += $"{item},";
                }
                // Cuts the final trailing comma; at this point at least one item has been added.
                returnStr = returnStr.Remove(returnStr.Length - 1);
                returnStr += "]";
            }
            return returnStr;
        }
        /// <summary>
        /// Works like the number builder, but each element is escaped and wrapped in backticks, so
        /// {"a","b"} becomes [`a`,`b`]. A null element escapes to "" and is written as ``.
        /// </summary>
        public static string GetForJS_ValidStringArray(System.Collections.Generic.IEnumerable<string> inputList)
        {
            if (inputList == null)
            {
                return String.Empty;
            }
            string returnStr = String.Empty;
            int length = inputList.Count();
            if (length >= 1)
            {
                returnStr += "[";
                foreach (var item in inputList)
                {
                    string itemFixed = GetForJS_ValidPath(item);
                    returnStr += "`" + itemFixed + "`,";
                }
                returnStr = returnStr.Remove(returnStr.Length - 1);
                returnStr += "]";
            }
            return returnStr;
        }
        public static string GetForJS_closeAllTabs()
        {
            return "closeAllTabs();";
        }
        public static string GetForJS_clearConsole()
        {
            return "clearConsole();";
        }
        public static string GetForJS_clearAllMarkers()
        {
            return "clearAllMarkers();";
        }
        /// <summary>
        /// A null or empty message gives no statement. When the type is empty, the call is written
        /// with only the message argument.
        /// </summary>
        public static string GetForJS_addMessageToConsole(string messageStr, string typeStr)
        {
            if (String.IsNullOrEmpty(messageStr))
            {
                return String.Empty;
            }
            messageStr = GetForJS_ValidPath(messageStr);
            string returnStr = String.Empty;
            if (!String.IsNullOrEmpty(typeStr))
            {
                returnStr = $"addMessageToConsole(`{messageStr}`, `{GetForJS_ValidPath(typeStr)}`);";
            }
            else
            {
                returnStr = "addMessageToConsole(`" + messageStr + "`);";
            }
            return returnStr;
        }
        /// <summary>
        /// Reads four parallel arrays from the same sequence in the same order. CodeLine is turned
        /// into text, so line numbers reach the script as template strings, not numbers.
        /// </summary>
        public static string GetForJS_displayCollectionToConsole(System.Collections.Generic.IEnumerable<NanoJConsoleMessage> consoleMessages)
        {
            if (consoleMessages == null)
            {
                return String.Empty;
            }
            var messages = consoleMessages.Select(obj => obj.Message);
            var types = consoleMessages.Select(obj => obj.Type);
            var fileNames = consoleMessages.Select(obj => obj.FileName);
            var codeLines = consoleMessages.Select(obj => obj.CodeLine.ToString());
            var messagesStr = GetForJS_ValidStringArray(messages);
            var typesStr = GetForJS_ValidStringArray(types);
            var fileNamesStr = GetForJS_ValidStringArray(fileNames);
            var codeLinesStr = GetForJS_ValidStringArray(codeLines);
            return $@"displayCollectionToConsole({messagesStr}, {typesStr}, {fileNamesStr}, {codeLinesStr});";
        }

        /// <summary>
        /// Uses the same parallel-array pattern as the console version, but the argument order here
        /// is path, line, message, type.
        /// </summary>
        public static string GetForJS_displayCollectionMarkersToTabs(System.Collections.Generic.IEnumerable<NanoJCodeMarker> codeMarkers)
        {
            if (codeMarkers == null)
            {
                return String.Empty;
            }
            var filePaths = codeMarkers.Select(obj => obj.FilePath);
            var lines = codeMarkers.Select(obj => obj.CodeLine.ToString());
            var messages = codeMarkers.Select(obj => obj.Message);
            var types = codeMarkers.Select(obj => obj.Type);
            var filePathsStr = GetForJS_ValidStringArray(filePaths);
            var linesStr = GetForJS_ValidStringArray(lines);
            var messagesStr = GetForJS_ValidStringArray(messages);
            var typesStr = GetForJS_ValidStringArray(types);
            return $@"displayCollectionMarkersToTabs({filePathsStr}, {linesStr}, {messagesStr}, {typesStr});";
        }

        /// <summary>
        /// When language is null or empty it becomes "c". When path is empty, no statement is
        /// written at all.
        /// </summary>
        public static string GetForJS_setTabText(string? code, string path, string language = "c")
        {
            if (String.IsNullOrEmpty(language))
            {
                language = "c";
            }

            string returnStr = String.Empty;
            if (!String.IsNullOrEmpty(path))
            {
                string codeFix = GetForJS_ValidPath(code);
                // Null code is sent as the text null inside backticks, which differs from empty
                // code, sent as ``.
                if (code == null)
                {
                    codeFix = "null";
                }
                string pathFix = GetForJS_ValidPath(path);
                returnStr = $"setTabText(`{codeFix}`,`{pathFix}`,`{GetForJS_ValidPath(language)}`);";
            }
            return returnStr;
        }

        /// <summary>
        /// A statement is written only when path, message and type are all non-empty and CodeLine
        /// is at least 1. The line is written as a bare number, unlike the collection version.
        /// </summary>
        public static string GetForJS_addMarkerToTab(NanoJCodeMarker codeMarker)
        {
            string returnStr = String.Empty;
            string pathFix = GetForJS_ValidPath(codeMarker.FilePath);
            if (!String.IsNullOrEmpty(pathFix) &&
                !String.IsNullOrEmpty(codeMarker.Message) &&
                !String.IsNullOrEmpty(codeMarker.Type) &&
                codeMarker.CodeLine >= 1)
            {
                string messageFix = GetForJS_ValidPath(codeMarker.Message);
                string typeFix = GetForJS_ValidPath(codeMarker.Type);
                returnStr = $"addMarkerToTab(`{pathFix}`, {codeMarker.CodeLine}, `{messageFix}`, `{typeFix}`);";
            }
            return returnStr;
        }

        /// <summary>
        /// Both sizes must be positive. They are sent as quoted strings, for example
        /// resizeDocument('800','600');.
        /// </summary>
        public static string GetForJS_resizeDocument(double width, double height)
        {
            string returnStr = String.Empty;
            if(width > 0 && height > 0)
            {
                returnStr = $@"resizeDocument('{width}','{height}');";
            }
            return returnStr;
        }

        /// <summary>
        /// Only the exact value "Light" maps to light. Any other non-empty value, including
        /// "light", maps to dark.
        /// </summary>
        public static string GetForJS_changeTheme(string theme)
        {
            string returnStr = String.Empty;
            if (!String.IsNullOrEmpty(theme))
            {
                if (theme == "Light")
                {
                    theme = "light";
                }
                else
                {
                    theme = "dark";
                }
                returnStr = $@"changeTheme('{theme}');";
            }
            return returnStr;
        }

        /// <summary>
        /// Uses the same theme mapping as changeTheme, but emits the editor-creation call.
        /// </summary>
        public static string GetForJS_createNanoJEditor(string theme)
        {
            string returnStr = String.Empty;
            if (!String.IsNullOrEmpty(theme))
            {
                if (theme == "Light")
                {
                    theme = "light";
                }
                else
                {
                    theme = "dark";
                }
                returnStr = $@"createNanoJEditor('{theme}');";
            }
            return returnStr;
        }
    }
}
