/*
 * Saves and loads a DataStructure's DataObject as a JSON file with System.Text.Json. Export writes
 * to the data folder under the object's ID. ImportFromFile creates an empty structure of the
 * requested type and fills its DataObject from the file, choosing the DataItem type through the
 * _associations table.
 */
using lanbenia.pnds.core;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.module;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace lanbenia.pnds.service.project;

public class JsonFilePersistenceService : IPersistenceService
{
    /// <summary>
    /// Keyed by structure type, so ImportFromFile with a type not listed here throws
    /// KeyNotFoundException.
    /// </summary>
    readonly Dictionary<Type, Type> _associations = new()
    {
        {typeof(PnDProject), typeof(ProjectDataItem)},
        {typeof(PnDSystem), typeof(SystemDataItem)},
        {typeof(PnDModulesGroup), typeof(ModulesGroupDataItem)},
        {typeof(PnDModule), typeof(ModuleDataItem)},
        {typeof(PnDMonitoringModule), typeof(MonitoringDataItem)},
        {typeof(PnDPropertiesGroup), typeof(PropertiesGroupDataItem)},
        {typeof(OscilloscopeSettingsDataEntry), typeof(OscilloscopeSettingsDataItem)}
    };
    public bool IsProjectMigrated { get; set; }

    /// <summary>
    /// Writes the structure into the data folder, one file per structure named after its ID;
    /// recreate deletes the file first.
    /// </summary>
    public void Export(DataStructure dataStructure, bool recreate = false)
    {
        // Creates the folder when missing and does nothing when it already exists.
        Directory.CreateDirectory(AppConfig.Paths.DbFolder);
        string fileName = Path.Combine(AppConfig.Paths.DbFolder, dataStructure.DataObject.ID + ".json");
        // Without recreate, WriteAllText still overwrites the file; recreate deletes it first.
        if (recreate && File.Exists(fileName))
        {
            File.Delete(fileName);
        }

        ExportToFile(dataStructure, fileName);
    }

    public void ExportToFile(DataStructure dataStructure, string fileName, bool cloneStructure = false)
    {
        var serializeOptions = new JsonSerializerOptions
        {
            WriteIndented = false
        };

        // Serializing with the runtime type includes properties of derived DataItem classes, and
        // the output stays on one line.
        File.WriteAllText(fileName, JsonSerializer.Serialize(dataStructure.DataObject, dataStructure.DataObject.GetType(), serializeOptions));
    }

    public T ImportFromFile<T>(string fileName) where T : DataStructure
    {
        var dataStructureType = typeof(T);
        // T needs a public parameterless constructor that also sets DataObject, or the check below
        // throws ArgumentException.
        var dataStructure = (DataStructure)Activator.CreateInstance(dataStructureType)!;

        if (dataStructure.DataObject?.GetType() != null)
        {
            // Null options means the System.Text.Json defaults, which match property names
            // case-sensitively.
            dataStructure.DataObject = (JsonSerializer.Deserialize(File.ReadAllText(fileName), _associations[dataStructureType], (JsonSerializerOptions?)null) as DataItem)!;

            return (dataStructure as T)!;
        }
        else
            throw new ArgumentException("Illegal Data Type");
    }
}
