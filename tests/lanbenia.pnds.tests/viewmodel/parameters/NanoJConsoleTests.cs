/*
 * Tests UcNanoJViewModel's rename command on the project service's current NanoJ entry. A name
 * held by other settings is refused with one warning. A free name renames the selected settings
 * and marks the entry modified. The same Warnings instance goes to the container and to the view
 * model, so warnings from either one land in a single list.
 */
using System.Reflection;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The NanoJ console's settings name box (UCNanoJConsole.TextBox_LostFocus) renames the current
// NanoJ entry's selected settings, unless other settings of the entry hold the name.
[Collection("IocHandler container")]
public class NanoJConsoleTests
{
    private sealed class Warnings : IDialogMessage
    {
        public List<string> Shown { get; } = [];
        public void ShowWarning(string message, string caption) => Shown.Add(message);
        /// <summary>
        /// Every dialog except a warning throws, so any other dialog during a rename fails the
        /// test.
        /// </summary>
        public void ShowInfo(string message, string caption) => throw new NotSupportedException();
        public void ShowError(string message, string caption) => throw new NotSupportedException();
        public void ShowError(Exception exception, string caption) => throw new NotSupportedException();
        public bool ShowQuestion(string message, string caption) => throw new NotSupportedException();
        public MessageBoxCustomResult ShowQuestionWithCancel(string message, string caption) => throw new NotSupportedException();
    }

    // The NanoJ entry takes the NanoJ service from the container; a rename never calls it.
    public class Unused : DispatchProxy
    {
        /// <summary>
        /// Any call at all throws, so a call into the NanoJ service fails the test.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException();
    }

    [Fact]
    public void TheSelectedSettingsTakeTheEditedNameUnlessAnotherHoldsIt()
    {
        var warnings = new Warnings();
        // Set before the entry below is created.
        IocHandler.Instance.ServiceProvider = new ServiceCollection()
            .AddSingleton<IDialogMessage>(warnings)
            .AddSingleton(DispatchProxy.Create<INanoJPrototypeService, Unused>())
            .BuildServiceProvider();
        // SelectedSettingsID 1 picks "Fast", the second settings; the later asserts show it is the
        // one renamed.
        var entry = new NanoJComplexParameterModuleEntry
        {
            AllNanoJSettings = [new() { Name = "Default" }, new() { Name = "Fast" }],
            SelectedSettingsID = 1,
        };
        var projectService = new ProjectService(null, null, new ObjectDictionaryService(), null) { CurrentNanoJModuleEntry = entry };
        // "Default" is held by the other settings, so the first apply must be refused.
        var console = new UcNanoJViewModel(projectService, warnings) { EditConfigurationSettingsName = "Default" };

        console.OnSettingsNameRenameApplyCommand();
        Assert.Equal(["Default", "Fast"], entry.AllNanoJSettings.Select(s => s.Name));
        Assert.Single(warnings.Shown);

        console.EditConfigurationSettingsName = "Slow";
        console.OnSettingsNameRenameApplyCommand();
        Assert.Equal(["Default", "Slow"], entry.AllNanoJSettings.Select(s => s.Name));
        Assert.True(entry.IsModified);
        // Still one warning, because the successful rename showed none.
        Assert.Single(warnings.Shown);
    }
}
