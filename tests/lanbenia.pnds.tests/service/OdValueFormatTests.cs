using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.operations;

namespace lanbenia.pnds.tests.service;

// The text forms in which scripts and the console read and write object values.
public class OdValueFormatTests
{
    [Fact]
    public void ValuesAreWrittenAtTheWidthOfTheirTypeAndReadInTheChosenFormat()
    {
        // 300 does not fit a signed byte: it is cut to 44, and the caller is told.
        Assert.Equal("44", OdCommandExecutorHelper.GetOdValueToWriteAsString("300", ScriptingFormat.Dec, ObjectEntryDataType.I8, out bool wasCast));
        Assert.True(wasCast);
        Assert.Equal("-1", OdCommandExecutorHelper.GetOdValueToWriteAsString("0xFFFF", ScriptingFormat.Hex, ObjectEntryDataType.I16, out _));
        // A REAL32 value is sent as its float bits, and read back from them.
        Assert.Equal("1065353216", OdCommandExecutorHelper.GetOdValueToWriteAsString("1.0", ScriptingFormat.REAL32, ObjectEntryDataType.U32, out _));
        Assert.Equal("1.5", OdCommandExecutorHelper.GetReadOdValueAsString(1069547520, ScriptingFormat.REAL32, ObjectEntryDataType.U32));

        Assert.Equal("0x00FF", OdCommandExecutorHelper.GetReadOdValueAsString(0x1FF00FF, ScriptingFormat.Hex, ObjectEntryDataType.U16));
        Assert.Equal("-2", OdCommandExecutorHelper.GetReadOdValueAsString(0xFE, ScriptingFormat.Dec, ObjectEntryDataType.I8));
    }
}
