/*
 * Converts a stored legacy NanoJ module entry into a NanoJComplexParameterDataItem. The zipped
 * JSON file list is unpacked into a LegacyNanoJProjectModel, then rebuilt as a NanoJDirectory that
 * is serialized, zipped again and stored as the item's project blob. When the source code is
 * missing or loading throws, an empty default project is built instead. Version and configuration
 * data are copied over in both cases.
 */
using Newtonsoft.Json;
using lanbenia.pnds.core;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.techbase.filesystem;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;


namespace lanbenia.pnds.service.modules.nanoj.legacy;

public static class RecoveryHelperNanoJLegacy
{
    /// <summary>
    /// Used when a project has a blank name.
    /// </summary>
    private static string NameForEmptyStr = "NanoJ Project (Recovered)";
    /// <summary>
    /// Used as the item name of a default project that has a blank name.
    /// </summary>
    private static string NameForLostCode = "NanoJ Project (Without Code)";
    /// <summary>
    /// Any exception while unpacking or rebuilding the project is logged and replaced by the
    /// default project, so a broken blob still yields an item.
    /// </summary>
    public static NanoJComplexParameterDataItem? ParseLegacyNanoJData(LegacyNanoJModuleEntryDataItem LegacyNanoJ)
    {
        NanoJComplexParameterDataItem? ret = null;

        if (LegacyNanoJ.SourceCodeDataEntry?.Value != null)
        {
            try
            {
                ret = RecoverLegacyNanoJProject(LoadLegacyNanoJProject(LegacyNanoJ));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not load legacy nanoJ project {Name}. {Exception}", LegacyNanoJ.ProjectName, ex);
                ret = RecoveryHelperNanoJLegacy.GetDefaultNanoJProject(LegacyNanoJ.Name);
            }
        }
        else
        {
            ret = RecoveryHelperNanoJLegacy.GetDefaultNanoJProject(LegacyNanoJ.Name);
        }
        ret.Version = LegacyNanoJ.ProjectVersion;
        if (LegacyNanoJ.ConfigurationsDataEntry != null)
        {
            // Stored configurations are copied over as they are, and the first settings entry is
            // selected.
            ret.NanoJSettingsData = LegacyNanoJ.ConfigurationsDataEntry;
            ret.SelectedNanoJSettingsID = 0;
        }

        return ret;
    }
    public static LegacyNanoJProjectModel? LoadLegacyNanoJProject(LegacyNanoJModuleEntryDataItem LegacyNanoJ)
    {
        if (LegacyNanoJ?.SourceCodeDataEntry?.Value != null)
        {
            // The blob is unzipped into UTF-8 JSON holding a list of name/content pairs.
            byte[] json = DataCompressing.Unzip(LegacyNanoJ.SourceCodeDataEntry.Value);

            var filesList = JsonConvert.DeserializeObject<List<NameContentModel>>(Encoding.UTF8.GetString(json));

            // The first pair holds the project model JSON. Each later pair is one source file
            // whose name is cut down to its file name and placed in the NanoJ project folder.
            LegacyNanoJProjectModel legacyNanoJProject = JsonConvert.DeserializeObject<LegacyNanoJProjectModel>(Encoding.UTF8.GetString(filesList[0].Content));

            for (int i = 1; i < filesList.Count; i++)
            {
                legacyNanoJProject.AddLegacyNanoJFile(new LegacyNanoJFileModel()
                {
                    Directory = AppConfig.Paths.NanoJProjectFolderPath,
                    Name = System.IO.Path.GetFileName(filesList[i].Name)
                }, Encoding.UTF8.GetString(filesList[i].Content));
            }

            return legacyNanoJProject;
        }
        return null;
    }
    public static NanoJComplexParameterDataItem? RecoverLegacyNanoJProject(LegacyNanoJProjectModel LegacyProjectModel)
    {
        if (LegacyProjectModel != null)
        {
            // One new GUID serves as both the directory path and the item ID, so the files and the
            // item stay linked.
            Guid recoveredNanoJID = Guid.NewGuid();
            string newPath = recoveredNanoJID.ToString();
            NanoJComplexParameterDataItem? ret;
            NanoJDirectory dir;
            if (!String.IsNullOrWhiteSpace(LegacyProjectModel.Name))
            {
                dir = new NanoJDirectory(newPath) { Name = LegacyProjectModel.Name };
            }
            else
            {
                dir = new NanoJDirectory(newPath) { Name = NameForEmptyStr };
            }
            foreach (var file in LegacyProjectModel.ProjectFiles)
            {
                NanoJFile myFile = new NanoJFile();
                myFile.Content = file.TextContent;
                myFile.UpdatedContent = myFile.Content;
                myFile.Name = file.Name;
                // A file is the main file when its name matches the project's entry point. If no
                // name matches, no file is marked as main.
                myFile.IsMainFile = file.Name == LegacyProjectModel.EntryPoint;
                // For example, the file "main.cpp" gets the path "<guid>\main.cpp".
                myFile.Path = System.IO.Path.Combine(newPath, myFile.Name);
                dir.AddFile(myFile);
            }
            // The directory tree is stored as zipped UTF-8 JSON in the project files blob.
            string strJson = JsonConvert.SerializeObject(dir);

            byte[] zipped = DataCompressing.Zip(Encoding.UTF8.GetBytes(strJson));

            if (!String.IsNullOrWhiteSpace(LegacyProjectModel.Name))
            {
                ret = new NanoJComplexParameterDataItem()
                {
                    ID = recoveredNanoJID,
                    Name = LegacyProjectModel.Name
                };
            }
            else
            {
                ret = new NanoJComplexParameterDataItem()
                {
                    ID = recoveredNanoJID,
                    Name = NameForEmptyStr
                };
            }

            ret.NanoJProjectFilesData = new lanbenia.pnds.model.persistance.tree.data.BlobDataEntryDataItem()
            {
                Value = zipped,
            };
            return ret;
        }
        return null;
    }
    /// <summary>
    /// Builds a project with an empty directory under a new GUID. The item's ID is not set here.
    /// With a blank name, the directory is named NameForEmptyStr and the item is named
    /// NameForLostCode.
    /// </summary>
    public static NanoJComplexParameterDataItem GetDefaultNanoJProject(string? nameOfNanoJ)
    {
        NanoJComplexParameterDataItem? ret;
        NanoJDirectory dir;
        if (!String.IsNullOrWhiteSpace(nameOfNanoJ))
        {
            dir = new NanoJDirectory(Guid.NewGuid().ToString()) { Name = nameOfNanoJ };
        }
        else
        {
            dir = new NanoJDirectory(Guid.NewGuid().ToString()) { Name = NameForEmptyStr };
        }
        string strJson = JsonConvert.SerializeObject(dir);

        byte[] zipped = DataCompressing.Zip(Encoding.UTF8.GetBytes(strJson));


        if (!String.IsNullOrWhiteSpace(nameOfNanoJ))
        {
            ret = new NanoJComplexParameterDataItem()
            {
                Name = nameOfNanoJ
              };
        }
        else
        {
            ret = new NanoJComplexParameterDataItem()
            {
                Name = NameForLostCode
            };
        }
        ret.NanoJProjectFilesData = new lanbenia.pnds.model.persistance.tree.data.BlobDataEntryDataItem()
        {
            Value = zipped,
        };
        return ret;
    }
}
