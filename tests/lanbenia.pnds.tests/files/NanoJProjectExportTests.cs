using System.Reflection;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds.tests.files;

// A NanoJ project is exported as its project file plus a folder, named after the project, beside it.
[Collection("IocHandler container")]
public class NanoJProjectExportTests
{
    // The NanoJ entry takes the NanoJ service from the container; an export only asks it for the workspace.
    public class Workspace : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == nameof(INanoJPrototypeService.GetWorkspacePath) ? Path.GetTempPath() : throw new NotSupportedException();
    }

    [Fact]
    public void ExportWritesTheProjectFolderInsideTheChosenFolderAndLeavesItsOtherFiles()
    {
        IocHandler.Instance.ServiceProvider = new ServiceCollection()
            .AddSingleton<IDialogMessage, DialogMessageService>()
            .AddSingleton(DispatchProxy.Create<INanoJPrototypeService, Workspace>())
            .BuildServiceProvider();
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "keep");
        var entry = new NanoJComplexParameterModuleEntry();
        entry.CreateDefaultDataEntries();
        try
        {
            Assert.True(entry.ExportProjectNanoJ(Path.Combine(folder, "Homing.json")));
            Assert.True(File.Exists(Path.Combine(folder, "New NanoJ Project", "vmmcode.cpp")));

            // A project without a name has no folder of its own: the chosen folder is not emptied for it.
            entry.Name = "";
            Assert.False(entry.ExportProjectNanoJ(Path.Combine(folder, "Unnamed.json")));
            Assert.Equal("keep", File.ReadAllText(Path.Combine(folder, "notes.txt")));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}
