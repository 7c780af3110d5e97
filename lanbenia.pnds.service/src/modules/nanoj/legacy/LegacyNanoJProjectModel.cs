/*
 * Holds a legacy NanoJ project's name, its entry point and its file list. The first file added
 * while no entry point is set becomes the entry point.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.service.modules.nanoj.legacy;

[Serializable]
public class LegacyNanoJProjectModel
{
    public string Name { get; set; }
    public string EntryPoint { get; set; }
    [JsonIgnore]
    public List<LegacyNanoJFileModel> ProjectFiles { get; private set; } = new List<LegacyNanoJFileModel>();
    /// <summary>
    /// Returns false for a null file. Null or whitespace text is stored as an empty string. Because
    /// ProjectFiles is excluded from JSON, a deserialized project starts with no files.
    /// </summary>
    public bool AddLegacyNanoJFile(LegacyNanoJFileModel legacyNanoJFileModel, string? textContent = null)
    {
        if (legacyNanoJFileModel != null)
        {
            if (!String.IsNullOrWhiteSpace(textContent))
            {
                legacyNanoJFileModel.TextContent = textContent;
            }
            else
            {
                legacyNanoJFileModel.TextContent = string.Empty;
            }


            if ((ProjectFiles.Count == 0) && (EntryPoint == null))
            {
                legacyNanoJFileModel.IsEntryPoint = true;
                EntryPoint = legacyNanoJFileModel.Name;
            }
            ProjectFiles.Add(legacyNanoJFileModel);

            return true;
        }
        return false;
    }
}
