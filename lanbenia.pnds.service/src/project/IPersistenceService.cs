/*
 * Contract for persisting a DataStructure tree and reading one back from a file as a requested
 * DataStructure subtype, with a migration flag.
 */
using lanbenia.pnds.service.tree;

namespace lanbenia.pnds.service.project
{
    public interface IPersistenceService
    {
        public bool IsProjectMigrated { get; set; }

        public void Export(DataStructure dataStructure, bool recreate = false);

        public void ExportToFile(DataStructure dataStructure, string fileName, bool cloneStructure = false);

        public T ImportFromFile<T>(string fileName) where T : DataStructure;
    }
}
