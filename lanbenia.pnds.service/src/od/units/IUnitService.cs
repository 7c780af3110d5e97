using System.Threading.Tasks;

namespace lanbenia.pnds.service.od.units;

/// <summary>
/// Interface for implementing a service that reads and translates the units for an OD index and subindex.
/// This units service is used to provide OD text in respective unit.
/// </summary>
public interface IUnitService
{
    /// <summary>
    /// Evaluates the units for a given OD from the selected language, and optionally translates them.
    /// </summary>
    /// <param name="index">Index of the OD</param>
    /// <param name="subindex">Subindex of the OD</param>
    /// <returns>Translated unit</returns>
    Task<string> EvaluateUnit(ushort index, byte subindex);
}
