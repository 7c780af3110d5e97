using lanbenia.pnds.model.persistance.tree.data;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    /// <summary>
    /// The value of a Scripting module's Xml node
    /// </summary>
    [System.Serializable]
    public class ScriptingDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// The list is initialised empty so a new item can be added to without a null check.
        /// </summary>
        public List<ScriptingButtonDefinition> ButtonDefinitions { get; set; } = new();
    }
}
