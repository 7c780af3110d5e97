using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.tests.model;

public class ErrorWarningGroupsTests
{
    [Fact]
    public void OdGroupsHoldWhatAFailedDeviceAccessSets()
    {
        // The communication service sets these on a refused read or write and clears OdErrors and
        // OdWarnings after the next good write; the view clears the OnlineOnly groups when the
        // entry is replaced.
        PnDErrorType[] setOnFailedAccess =
        {
            PnDErrorType.OdWriteRoObject, PnDErrorType.OdProtocolError,
            PnDErrorType.OdAccessVolatileOd, PnDErrorType.OdParameterValueImmutable
        };
        PnDWarningType[] warnedOnFailedAccess = { PnDWarningType.OdObjectNotSupported, PnDWarningType.OdStringNotNullTerminated };

        Assert.All(setOnFailedAccess, e => Assert.Contains(e, PnDErrorGroups.OdErrors));
        Assert.All(setOnFailedAccess, e => Assert.Contains(e, PnDErrorGroups.OnlineOnly));
        Assert.All(warnedOnFailedAccess, w => Assert.Contains(w, PnDWarningGroups.OdWarnings));
        Assert.All(warnedOnFailedAccess, w => Assert.Contains(w, PnDWarningGroups.OnlineOnly));

        // Input errors and PDO errors stay when the device is reached again.
        PnDErrorType[] others = { PnDErrorType.SyntaxError, PnDErrorType.NegativeNumber, PnDErrorType.InvalidPropertyValue, PnDErrorType.Conflict };
        Assert.All(others.Concat(PnDErrorGroups.PdoErrors), e => Assert.DoesNotContain(e, PnDErrorGroups.OdErrors));
        Assert.Equal(5, PnDErrorGroups.PdoErrors.Length);
        Assert.All(PnDErrorGroups.PdoErrors, e => Assert.StartsWith("Pdo", e.ToString()));
    }
}
