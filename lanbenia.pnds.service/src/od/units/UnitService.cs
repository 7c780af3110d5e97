/*
 * Resolves the display unit of an object dictionary item. Most items carry their unit text
 * directly, but the marker values "-1" to "-4" mean the unit is read from the device's SI unit
 * objects for position or velocity. The read helpers store byte texts in the private fields, and
 * EvaluateUnit looks those up in the tables to build strings such as "e-3m" or "rev/min".
 */
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.project;
using lanbenia.wpfbase.converters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.od.units;

public class UnitService : IUnitService
{
    #region Private fields

    private readonly IObjectDictionaryService _dictionaryService;
    private readonly IProjectService _projectService;

    /// <summary>
    /// Lowercase hex text of the last position bytes read; it is kept between calls and cleared
    /// when a read throws.
    /// </summary>
    private string _exponentPosition = string.Empty;
    private string _nominatorPosition = string.Empty;

    /// <summary>
    /// The same for velocity, with a denominator part.
    /// </summary>
    private string _exponentSpeed = string.Empty;
    private string _nominatorSpeed = string.Empty;
    private string _denominatorSpeed = string.Empty;

    #endregion

    #region Fields

    /// <summary>
    /// Maps exponent byte text to the text placed before the unit name; "00" adds nothing.
    /// </summary>
    private readonly Dictionary<string, string> HexExponents = new()
    {
        { "06", "e+6" },
        { "05", "e+5" },
        { "04", "e+4" },
        { "03", "e+3" },
        { "02", "e+2" },
        { "01", "e+1" },
        { "00", ""    },
        { "ff", "e-1" },
        { "fe", "e-2" },
        { "fd", "e-3" },
        { "fc", "e-4" },
        { "fb", "e-5" },
        { "fa", "e-6" }
    };

    /// <summary>
    /// Time units placed after the slash in velocity units.
    /// </summary>
    private readonly Dictionary<string, string> DenominatorsVelocity = new()
    {
        { "03", "s"   },
        { "47", "min" },
        { "48", "h"   },
        { "49", "d"   },
        { "4a", "a"   }
    };

    /// <summary>
    /// Numerator names, used for both position and velocity.
    /// </summary>
    private readonly Dictionary<string, string> NominatorsVelocity = new()
    {
        { "01", "m"    },
        { "c1", "in"   },
        { "c2", "ft"   },
        { "40", "g"    },
        { "10", "rad"  },
        { "41", "°"    },
        { "42", "'"    },
        { "43", "''"   },
        { "b4", "rev"  },
        { "b5", "inc"  },
        { "ac", "step" },
        { "c0", "pole" },
        { "00", ""     },
    };

    #endregion

    public UnitService(IObjectDictionaryService dictionaryService, IProjectService projectService)
    {
        _dictionaryService = dictionaryService;
        _projectService = projectService;
    }

    public async Task<string> EvaluateUnit(ushort index, byte subindex)
    {
        var item = _dictionaryService.LoadItem(index, subindex);
        string unit = item?.Unit;

        if (!string.IsNullOrEmpty(unit))
        {
            // "-1" selects the position unit; "-2", "-3" and "-4" select the velocity unit, with
            // "-3" adding "/s" and "-4" adding "/s²".
            var specialUnits = new List<string> { "-1", "-2", "-3", "-4" };
            if (specialUnits.Contains(unit))
            {
                string resultMain;
                if (unit == "-1")
                {
                    await ReadPositionUnit();
                    // A key missing from a table gives null, which adds nothing to the
                    // concatenation. For example, exponent "fd" and numerator "01" give "e-3m".
                    HexExponents.TryGetValue(_exponentPosition, out var resultExponents);
                    NominatorsVelocity.TryGetValue(_nominatorPosition, out var resultNominators);
                    resultMain = resultExponents + resultNominators;
                    return resultMain;
                }
                else
                {
                    await ReadSpeedUnit();
                    HexExponents.TryGetValue(_exponentSpeed, out var resultExponents);
                    NominatorsVelocity.TryGetValue(_nominatorSpeed, out var resultNominators);
                    DenominatorsVelocity.TryGetValue(_denominatorSpeed, out var resultDenominators);
                    // For example, exponent "00", numerator "b4" and denominator "47" give
                    // "rev/min", and with unit "-3" they give "rev/min/s".
                    var degreePerSecondExtra = unit == "-3" ? "/s" : unit == "-4" ? "/s²" : string.Empty;

                    // Without a known denominator the slash is left out, so exponent "00" and
                    // numerator "b5" give "inc".
                    if (!string.IsNullOrEmpty(resultDenominators))
                    {
                        resultMain = resultExponents + resultNominators + "/" + resultDenominators + degreePerSecondExtra;
                    }
                    else
                    {
                        resultMain = resultExponents + resultNominators + degreePerSecondExtra;
                    }
                    return resultMain;
                }
            }
            else
            {
                return unit;
            }
        }

        // A null item or a null unit yields an empty string.
        return unit ?? string.Empty;
    }

    /// <summary>
    /// Lowercases the converter's text and strips "0x" so that it can match table keys such as "fd"
    /// or "b4".
    /// </summary>
    private static string ParseValue(int val)
    {
        return new IntToHexConverter().Convert(val, null, null, null)!.ToString().ToLower().Replace("0x", "");
    }

    private async Task ReadPositionUnit()
    {
        // The blocking device read runs on a thread-pool thread, so the caller's thread is not
        // held while it waits.
        await Task.Run(() =>
        {
            try
            {
                byte[] unitBytes = _projectService.CurrentSystem.SystemDevice.ReadBytes(OdAddress.SIUnitPosition_x60A8_x00.Index,
                                                                                        OdAddress.SIUnitPosition_x60A8_x00.SubIndex);

                // Only a four-byte reply is used, with bytes 3 and 2 giving exponent and
                // numerator. Any other length leaves the previous values, so the last unit read is
                // kept.
                if (unitBytes.Length == 4)
                {
                    _exponentPosition = ParseValue(unitBytes[3]);
                    _nominatorPosition = ParseValue(unitBytes[2]);
                }
            }
            catch (Exception)
            {
                // A failed read clears both parts, so neither adds any text to the unit.
                _exponentPosition = string.Empty;
                _nominatorPosition = string.Empty;
            }
        });
    }

    private async Task ReadSpeedUnit()
    {
        await Task.Run(() =>
        {
            try
            {
                byte[] unitBytes = _projectService.CurrentSystem.SystemDevice.ReadBytes(OdAddress.SIUnitVelocity_x60A9_x00.Index,
                                                                                        OdAddress.SIUnitVelocity_x60A9_x00.SubIndex);

                if (unitBytes.Length == 4)
                {
                    // Byte 1 also supplies the time denominator; the same length and failure rules
                    // as the position read apply.
                    _exponentSpeed = ParseValue(unitBytes[3]);
                    _nominatorSpeed = ParseValue(unitBytes[2]);
                    _denominatorSpeed = ParseValue(unitBytes[1]);
                }
            }
            catch (Exception)
            {
                _exponentSpeed = string.Empty;
                _nominatorSpeed = string.Empty;
                _denominatorSpeed = string.Empty;
            }
        });
    }
}
