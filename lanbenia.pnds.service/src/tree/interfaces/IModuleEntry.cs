/*
 * Entry inside a module, with a settable name and entry type and a read-only data entry it refers
 * to.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;
using System;

namespace lanbenia.pnds.service.tree.interfaces
{
    public interface IModuleEntry
    {
        public string Name { get; set; }

        public DataEntryBase DataEntry { get; }

        public lanbenia.pnds.model.enums.ModuleEntryType Type { get; set; }
    }
}
