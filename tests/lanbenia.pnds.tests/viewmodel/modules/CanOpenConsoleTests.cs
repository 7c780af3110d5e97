using System.Text;
using lanbenia.pnds.model.console;
using lanbenia.pnds.model.enums.console;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.Properties;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The CANopen console: CanOpenConsoleViewModel turns on its suggestions with
// IObjectDictionaryService.SearchForOdElements and puts a chosen one's GetIndexSubIndex() on the
// command line; Enter (AddResponse) sends the line to IProjectService.ExecuteControllerCommand and
// shows the answer. The view model activates messaging, which loads WPF here, so the test goes
// through the two services it calls, as the start composes them.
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
    public void ASuggestionBecomesTheCommandWhoseHelpAnswerComesFromTheDictionary()
    {
        var odService = new ObjectDictionaryService();
        Assert.True(odService.LoadOdXml(new SystemDataItem { ObjectDictionary = Encoding.UTF8.GetBytes(Xml) }));
        var projectService = new ProjectService(null, null, odService, null);

        string command = Assert.Single(odService.SearchForOdElements("604")).GetIndexSubIndex();
        Assert.Equal("6040:00", command);
        ConsoleResponse answer = projectService.ExecuteControllerCommand(null, "help " + command);
        Assert.Equal((ConsoleResponseType.Info, "6040:00 Controlword (U16, ReadWrite)"), (answer.Type, answer.Text));

        // An object the dictionary lacks is named as such; a read or write needs a connected device.
        Assert.Equal(Resources.FormatStr_ConsoleOdNotFoundException, projectService.ExecuteControllerCommand(null, "help 2FFF:01").Text);
        foreach (string deviceCommand in new[] { command, command + "=15" })
        {
            ConsoleResponse refused = projectService.ExecuteControllerCommand(null, deviceCommand);
            Assert.Equal((ConsoleResponseType.Error, Resources.ProjectService_ExecuteCanCommand_Device_is_not_connected__Please_connect_the_device_before_execute_commands_), (refused.Type, refused.Text));
        }
    }
}
