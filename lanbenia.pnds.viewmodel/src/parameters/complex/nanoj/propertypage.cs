/*
 * Three message types, each carrying one NanoJ complex parameter module entry that is set once
 * through the constructor and is read-only to other code. The classes differ only in their type,
 * so receivers tell the requests apart by which message type they register for.
 */
namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

public class LoadProjectInNanoJEditorMessage
{
    public lanbenia.pnds.service.tree.moduleentries.NanoJComplexParameterModuleEntry ModuleEntry { get; private set; }

    public LoadProjectInNanoJEditorMessage(lanbenia.pnds.service.tree.moduleentries.NanoJComplexParameterModuleEntry moduleEntry)
    {
        ModuleEntry = moduleEntry;
    }
}

public class OpenNanoJPropertiesMessage
{
    public lanbenia.pnds.service.tree.moduleentries.NanoJComplexParameterModuleEntry ModuleEntry { get; private set; }

    public OpenNanoJPropertiesMessage(lanbenia.pnds.service.tree.moduleentries.NanoJComplexParameterModuleEntry moduleEntry)
    {
        ModuleEntry = moduleEntry;
    }
}

public class ApplyNanoJSettingsMessage
{
    public lanbenia.pnds.service.tree.moduleentries.NanoJComplexParameterModuleEntry ModuleEntry { get; private set; }

    public ApplyNanoJSettingsMessage(lanbenia.pnds.service.tree.moduleentries.NanoJComplexParameterModuleEntry moduleEntry)
    {
        ModuleEntry = moduleEntry;
    }
}
