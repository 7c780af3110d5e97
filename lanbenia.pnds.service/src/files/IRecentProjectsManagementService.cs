/*
 * Keeps the list of recent project files and the last paths used for oscilloscope CSV, OD XML and
 * property-list CSV files.
 */
using lanbenia.pnds.model.files;

namespace lanbenia.pnds.service.files;

public interface IRecentProjectsManagementService
{
    string OscilloscopeCsvPath { get; set; }
    string OdXmlPath { get; set; }
    string PropertiesListCsvPath { get; set; }

    List<NprjFile> GetRecentFiles();
    void AddRecentFile(NprjFile nprj);
    void RemoveRecentFile(NprjFile file);
}
