using lanbenia.pnds.service.tree.moduleentries;

namespace lanbenia.pnds.service.comm.pdo;

/// <summary>
/// Service responsable for reading and writing the PDO mapping
/// No UI or view logic should be inside this service.
/// </summary>
public interface IPdoMappingService
{
    /// <summary>
    /// Writes the PDO transmitted and received mapping to the converter.
    /// </summary>
    /// <param name="pdoMappingModuleEntry">Object that translates the internal state of the UI to OD indices.</param>
    void WritePdoSettings(PdoMappingModuleEntry pdoMappingModuleEntry);

    /// <summary>
    /// Reads the PDO transmitted and received mapping from the converter.
    /// </summary>
    /// <param name="moduleEntry">entry with which the result should be associated.</param>
    void ReadPdoSettings(PdoMappingModuleEntry moduleEntry);
}
