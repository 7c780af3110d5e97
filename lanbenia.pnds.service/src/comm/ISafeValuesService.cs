/*
 * Picks object dictionary elements of a system that are to be read or written.
 */
using System.Collections.Generic;
using lanbenia.pnds.service.comm.objects;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.comm;

public interface ISafeValuesService
{
    ICollection<IObjectDictionaryElement> GetSafeValuesForReading(PnDSystem system);

    /// <summary>
    /// Unlike the reading variant, this returns an ordered list and hands back any errors through
    /// the out list.
    /// </summary>
    List<IObjectDictionaryElement> GetSafeValuesForWriting(PnDSystem system, out List<PnDError> errors);
}
