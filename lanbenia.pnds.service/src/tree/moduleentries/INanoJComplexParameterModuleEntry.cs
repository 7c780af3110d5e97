/*
 * Declares the contract for a module entry that holds a NanoJ directory tree, a main file, a list
 * of application configurations with a selected ID, and a DataItem that is read and written
 * through paired methods. Workspace, project and file operations report success as a bool, while
 * the file import, empty-file and lookup calls return a NanoJFile.
 */
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.service.modules.nanoj.objects;
using System.Collections.Generic;

namespace lanbenia.pnds.service.tree.moduleentries
{
    /// <summary>
    /// Interface representing a NanoJ complex parameter in the PnD system.
    /// Provides data structures and persistence helpers for NanoJ programs and settings.
    /// </summary>
    public interface INanoJComplexParameterModuleEntry
    {
        List<string> ReservedFileNames { get; }
        NanoJFile MainFile { get; }
        NanoJDirectory NanoJRootDirectory { get; set; }
        List<NanoJApplicationConfiguration> AllNanoJSettings { get; set; }
        /// <summary>
        /// Being a byte, the selected ID can only range from 0 to 255.
        /// </summary>
        byte SelectedSettingsID { get; set; }
        DataItem DataObject { get; set; }
        void ReadDataItem(DataItem item);
        void WriteDataItem(DataItem item);
        bool SetAsMainFile(NanoJFile targetFile);
        bool SetupWorkspace(string targetDirectoryPath);
        bool RemoveFileNanoJ(NanoJFile targetFile);
        bool RenameProjectNanoJ(string targetName);
        bool RenameFileNanoJ(NanoJFile targetFile, string fileName);
        bool ExportProjectNanoJ(string targetProjectPath);
        bool ExportFileNanoJ(NanoJFile nanoJFile, string targetFilePath);
        bool ImportProjectNanoJ(string targetProjectPath);
        NanoJFile ImportFileNanoJ(string targetFilePath);
        NanoJFile AddEmptyFileNanoJ();
        NanoJFile GetAppJsonVariables();
        NanoJFile GetFileFromProjectByName(string fileNameInProject);
        void CreateDefaultDataEntries();
        /// <summary>
        /// The argument is optional and defaults to null, so callers may invoke this without one.
        /// </summary>
        ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null);
    }
}
