/*
 * Checks which dump lines and files OdMonitorService reads back, and that a failed dump leaves the
 * same service able to run the next one. Each test puts a fresh container into the shared
 * IocHandler before building the service: a project service over an empty object dictionary, and a
 * dialog service. The xUnit collection keeps tests that replace that container from running at the
 * same time.
 */
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The OD monitor's import: OdMonitorViewModel's import command hands the file to
// IOdMonitorService.ImportDeviceOdValues, which takes it only when IsContentInDumpFileValid finds
// lines it can read back. The view model activates messaging (WPF here), so the service is asked.
[Collection("IocHandler container")]
public class OdMonitorTests
{
    [Fact]
    public void ADumpIsImportableInTheFormItIsWrittenAndWithTheSpacesAndPrefixesTheFormatAllows()
    {
        // The container has to be in place before OdMonitorService is constructed below.
        IocHandler.Instance.ServiceProvider = new ServiceCollection()
            .AddSingleton<IProjectService>(new ProjectService(null, null, new ObjectDictionaryService(), null))
            .AddSingleton<IDialogMessage, DialogMessageService>()
            .BuildServiceProvider();
        using var service = new OdMonitorService();

        // ControllerObject.ToDumpFormattedString, as DumpDeviceOdValues writes each line.
        Assert.True(service.IsLineInDumpFileValid("0x6040:0x00=15 // Controlword"));
        // Spaces around the separators, an index and subindex without 0x, a hex value and a
        // trailing semicolon are all read.
        Assert.True(service.IsLineInDumpFileValid("6040 : 00 = 0x000F; // Controlword"));
        Assert.False(service.IsLineInDumpFileValid("0x6040=15 // no subindex"));
        Assert.False(service.IsLineInDumpFileValid("// Controlword"));

        // A comment line before a readable line does not spoil the content; with no readable line
        // the content is refused.
        Assert.True(service.IsContentInDumpFileValid(["// PD4-E", "0x6040:0x00=15 // Controlword"]));
        Assert.False(service.IsContentInDumpFileValid(["// PD4-E", "Controlword=15"]));
    }

    [Fact]
    public async Task AFailedDumpLeavesTheMonitorFreeForTheNextDump()
    {
        IocHandler.Instance.ServiceProvider = new ServiceCollection()
            .AddSingleton<IProjectService>(new ProjectService(null, null, new ObjectDictionaryService(), null))
            .AddSingleton<IDialogMessage, DialogMessageService>()
            .BuildServiceProvider();
        using var service = new OdMonitorService();
        // GetTempFileName creates the file, and deleting it leaves a unique empty path, so the
        // final File.Exists shows that the dump wrote it.
        string target = Path.GetTempFileName();
        File.Delete(target);

        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => service.DumpDeviceOdValues(Path.Combine(target, "missing", "dump.txt")));
        // This is the same service as the failed call, so the test passes only if that failure
        // left the monitor free.
        await service.DumpDeviceOdValues(target);

        Assert.True(File.Exists(target));
        File.Delete(target);
    }
}
