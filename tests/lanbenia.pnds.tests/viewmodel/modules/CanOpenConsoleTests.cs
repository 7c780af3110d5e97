using System.Text;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.pnds.viewmodel.modules.console;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds.tests.viewmodel.modules;

// Each of these replaces IocHandler's one container, so they run one after another.
[Collection("IocHandler container")]
public class CanOpenConsoleTests
{
    private const string Xml = """
        <objectDictionary>
          <entry index="0x6040"><name>Controlword</name>
            <subEntry subindex="0x00"><name>Controlword</name><dataType>U16</dataType><access>rw</access><defaultValue>6</defaultValue></subEntry>
          </entry>
        </objectDictionary>
        """;

    [Fact]
    public void ASuggestionBecomesTheCommandWhoseAnswerTheConsoleShows()
    {
        var odService = new ObjectDictionaryService();
        Assert.True(odService.LoadOdXml(new SystemDataItem { ObjectDictionary = Encoding.UTF8.GetBytes(Xml) }));
        // The console takes its services from the container, as in the program (the dialog
        // service is there for the other tests that share the container).
        IocHandler.Instance.ServiceProvider = new ServiceCollection()
            .AddSingleton<IObjectDictionaryService>(odService)
            .AddSingleton<IProjectService>(new ProjectService(null, null, odService, null))
            .AddSingleton<IDialogMessage, DialogMessageService>()
            .BuildServiceProvider();
        var console = new CanOpenConsoleViewModel();

        console.ToggleIntellisenseCommand.Execute(null);
        console.ConsoleCommand = "604";
        Assert.Equal("Controlword", Assert.Single(console.SuggestedCommands).SubEntryName);
        console.SelectedSuggestion = console.SuggestedCommands[0];
        Assert.Equal(("6040:00", false), (console.ConsoleCommand, console.IsIntellisenseEnabled));

        console.AddResponse("help " + console.ConsoleCommand);
        Assert.EndsWith(Environment.NewLine + "help 6040:00" + Environment.NewLine + "6040:00 Controlword (U16, ReadWrite)", console.ConsoleContent);
        Assert.Equal(new[] { "help 6040:00", "" }, console.Commands);
        Assert.Equal(string.Empty, console.ConsoleCommand);

        // A read with no connected device answers with an error; an empty line repeats the last command.
        console.AddResponse("6040:00");
        console.AddResponse("");
        Assert.Equal(new[] { "help 6040:00", "6040:00", "" }, console.Commands);
        string errorAnswer = Environment.NewLine + "6040:00" + Environment.NewLine + "ERROR: ";
        Assert.Equal(2, console.ConsoleContent.Split(errorAnswer).Length - 1);
    }
}
