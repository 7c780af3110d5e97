/*
 * Tests the checks in PdoSettingsDataEntry. Validate says whether an active PDO passes, and
 * GetErrors lists the PnDErrorType codes that fail. Its text properties parse input and report bad
 * text as an input error.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;

namespace lanbenia.pnds.tests.tree;

/// <summary>
/// The rules a PDO's settings are checked against before they are written to a device.
/// </summary>
public class PdoSettingsTests
{
    /// <summary>
    /// IsRx, CobID and MappedObjects can be given only here, in the initializer; assigning them
    /// later throws.
    /// </summary>
    private static PdoSettingsDataEntry Pdo(bool isRx) => new() { IsRx = isRx, CobID = new PdoCobID(), MappedObjects = [] };

    [Fact]
    public void ActivePdoNeedsValidCobIdTransmissionTypeAndMappedObjects()
    {
        var pdo = Pdo(isRx: false);
        Assert.True(pdo.Validate()); // an inactive PDO is not checked

        pdo.IsActive = true;
        // The COB-ID object counts as valid on its own, yet the PDO still rejects its CAN-ID.
        Assert.True(pdo.CobID.IsValid);
        Assert.Contains(PnDErrorType.PdoInvalidCobId, pdo.GetErrors()); // CAN-ID 0
        Assert.Contains(PnDErrorType.PdoMappedObjectCountZero, pdo.GetErrors());

        // The text is read as hex, so the final check finds 0x181.
        pdo.CobID.CanIDAsString = "181";
        pdo.TransmissionType = 245; // reserved
        for (var i = 0; i < 5; i++)
            pdo.MappedObjects.Add(new CanAddress { Index = 0x6041, ObjectLength = 16 });
        Assert.False(pdo.Validate());
        // Five 16-bit objects make 80 bits, which is too many. Sorting the errors keeps the check
        // independent of the order they are reported in.
        Assert.Equal(new[] { PnDErrorType.PdoInvalidTransmissionType, PnDErrorType.PdoMappedObjectsSizeExceedsMaximum },
            pdo.GetErrors().OrderBy(e => e));

        pdo.TransmissionType = 255;
        // Four objects, 64 bits, fit, and 255 is an accepted transmission type.
        pdo.MappedObjects.RemoveAt(0);
        Assert.True(pdo.Validate());
        Assert.Empty(pdo.GetErrors());
        // Masking with 0x7FF keeps the low 11 bits of the COB-ID value.
        Assert.Equal(0x181u, pdo.CobID.Value & 0x7FF);
    }

    [Fact]
    public void TextFieldsReportInputErrorsAndSettingsSetOnceStay()
    {
        var pdo = Pdo(isRx: true);
        pdo.InhibitTimeAsString = "x";
        Assert.True(pdo.InhibitTimeErrorsWarnings.HasErrors);
        Assert.Contains(PnDErrorType.InputValueError, pdo.GetErrors());
        pdo.EventTimerAsString = "100";
        pdo.InhibitTimeAsString = "10";
        Assert.False(pdo.InhibitTimeErrorsWarnings.HasErrors);
        Assert.DoesNotContain(PnDErrorType.InputValueError, pdo.GetErrors());
        Assert.Equal(((ushort)10, (ushort)100), (pdo.InhibitTime, pdo.EventTimer));

        Assert.Throws<InvalidOperationException>(() => pdo.IsRx = false);
        Assert.Throws<InvalidOperationException>(() => pdo.CobID = new PdoCobID());
        Assert.Throws<InvalidOperationException>(() => pdo.MappedObjects = []);

        // A fixed COB-ID (a slot's default) cannot be edited.
        pdo.CobID.SetFixedPdoCobId(null, 0x200);
        Assert.Equal(0x200u, pdo.CobID.CanID);
        Assert.Throws<InvalidOperationException>(() => pdo.CobID.CanIDAsString = "201");
    }
}
