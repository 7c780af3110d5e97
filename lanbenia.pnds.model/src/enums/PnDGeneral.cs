/*
 * Lists fifteen ObjectEntryDataType members by name, in a fixed order from U8 to X4.
 */
using System.Collections.Generic;
using System.Resources;

namespace lanbenia.pnds.model.enums;

public static class PnDGeneral
{
    public static List<string> GetSupportedOdTypesStringList()
    {
        // A new list is built on every call, so callers may add or remove items without affecting
        // later calls. Each string is the member name from ToString, such as "REAL32".
        return [ObjectEntryDataType.U8.ToString(),
            ObjectEntryDataType.I8.ToString(),
            ObjectEntryDataType.U16.ToString(),
            ObjectEntryDataType.I16.ToString(),
            ObjectEntryDataType.U32.ToString(),
            ObjectEntryDataType.I32.ToString(),
            ObjectEntryDataType.REAL32.ToString(),
            ObjectEntryDataType.VS.ToString(),
            ObjectEntryDataType.OS.ToString(),
            ObjectEntryDataType.DOMAIN.ToString(),
            ObjectEntryDataType.N2.ToString(),
            ObjectEntryDataType.N4.ToString(),
            ObjectEntryDataType.V2.ToString(),
            ObjectEntryDataType.X2.ToString(),
            ObjectEntryDataType.X4.ToString()];
    }
}
