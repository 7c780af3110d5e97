/*
 * Checks that a legacy NanoJ entry becomes a current NanoJ project: the zipped JSON list of named
 * blobs is unpacked, its project blob gives the name and main file, and the source files are
 * repacked as a zipped NanoJDirectory. A blob that cannot be unzipped still yields a project, with
 * no files.
 */
using System.Text;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.modules.nanoj.legacy;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace lanbenia.pnds.tests.files;

// Each of these replaces IocHandler's one container, so they run one after another.
[Collection("IocHandler container")]
public class LegacyNanoJTests
{
    private static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);

    [Fact]
    public void LegacyProjectOpensAsAProjectWithItsFilesAndMainFile()
    {
        // The legacy blob: zipped JSON, the project description first, then each source file.
        var stored = new List<NameContentModel>
        {
            new() { Name = "project", Content = Utf8("""{ "Name": "Homing", "EntryPoint": "main.cpp" }""") },
            new() { Name = "old/helpers.h", Content = Utf8("int twice(int x);") },
            new() { Name = "old/main.cpp", Content = Utf8("void user() {}") },
        };
        var legacy = new LegacyNanoJModuleEntryDataItem
        {
            Name = "NanoJ", ProjectVersion = "1.2",
            SourceCodeDataEntry = new BlobDataEntryDataItem { Value = DataCompressing.Zip(Utf8(JsonConvert.SerializeObject(stored))) },
        };

        // The legacy file model takes the dialog service from the container, as in the program.
        if (IocHandler.Instance.ServiceProvider?.GetService<IDialogMessage>() == null)
        {
            // Set only when no dialog service is registered, so a container that another test in
            // the collection already built is kept.
            IocHandler.Instance.ServiceProvider = new ServiceCollection().AddSingleton<IDialogMessage, DialogMessageService>().BuildServiceProvider();
        }

        var project = RecoveryHelperNanoJLegacy.ParseLegacyNanoJData(legacy)!;

        // The name comes from the "project" blob and the version from the item's ProjectVersion.
        Assert.Equal(("Homing", "1.2"), (project.Name, project.Version));
        var directory = JsonConvert.DeserializeObject<NanoJDirectory>(Encoding.UTF8.GetString(DataCompressing.Unzip(project.NanoJProjectFilesData.Value)))!;
        Assert.Equal("Homing", directory.Name);
        // The "old/" folder is dropped from the names, the "project" blob is not listed as a file,
        // and only main.cpp, which matches EntryPoint, is marked as the main file.
        Assert.Equal(new[] { ("helpers.h", false, "int twice(int x);"), ("main.cpp", true, "void user() {}") },
            directory.Files.Select(f => (f.Name, f.IsMainFile, f.Content)));
    }

    [Fact]
    public void BrokenLegacyBlobOpensAsAnEmptyProject()
    {
        var legacy = new LegacyNanoJModuleEntryDataItem { Name = "NanoJ", SourceCodeDataEntry = new BlobDataEntryDataItem { Value = Utf8("not zipped") } };

        var project = RecoveryHelperNanoJLegacy.ParseLegacyNanoJData(legacy)!;

        // With nothing readable in the blob, the name falls back to the data item's own Name.
        Assert.Equal("NanoJ", project.Name);
        Assert.Empty(JsonConvert.DeserializeObject<NanoJDirectory>(Encoding.UTF8.GetString(DataCompressing.Unzip(project.NanoJProjectFilesData.Value)))!.Files);
    }
}
