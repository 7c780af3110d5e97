using System.Collections.Generic;

namespace lanbenia.pnds.service.settings
{
    /// <summary>
    /// Per bus, which settings key gives the value of which NanoLib bus hardware option.
    /// </summary>
    public class NanolibTimeoutsMappings
    {
        /// <summary>
        /// Settings key to REST bus hardware option name. The settings hold no REST timeout option,
        /// so no option is added.
        /// </summary>
        public Dictionary<string, string> Rest { get; } = new();
    }
}
