/*
 * Reads, writes and looks up the data type of single OD entries on a system, with index and
 * subindex given as strings.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.operations;

public interface IOdCommandExecutor
{
    Task<string> ReadOd(PnDSystem system, string index, string subindex, ScriptingFormat format);

    Task<ObjectEntryDataType> GetDataType(PnDSystem system, string index, string subindex);

    /// <summary>
    /// Like ReadOd, it returns a string.
    /// </summary>
    Task<string> WriteOd(PnDSystem system, string index, string subindex, string value, ScriptingFormat format);
}
