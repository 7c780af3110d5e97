/*
 * Holds one console entry; Type defaults to "info", FileName to empty, and Message is unset.
 */
using System;

namespace lanbenia.pnds.service.modules.nanoj
{
    public class NanoJConsoleMessage
    {
        public string Message { get; set; }
        public string Type { get; set; } = "Info".ToLower();
        public string FileName { get; set; } = string.Empty;
        public int CodeLine { get; set; }
    }
}
