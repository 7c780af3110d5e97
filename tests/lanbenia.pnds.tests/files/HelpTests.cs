using lanbenia.pnds.core;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.od;

namespace lanbenia.pnds.tests.files;

public class HelpTests
{
    [Fact]
    public void OdDescriptionIsTheFunctionSectionOfTheHelpPage()
    {
        Directory.CreateDirectory(AppConfig.Paths.HelpContentOdFolder);
        File.WriteAllText(Path.Combine(AppConfig.Paths.HelpContentOdFolder, "OD_6040_00.html"), """
            <html><head><title>6040h Controlword</title></head>
            <body><div class="nav">Menu</div>
            <div class="wh_topic_content body"><h1>6040h Controlword</h1>
              <h2>Function</h2><div> Switches the power state machine. </div>
              <h2>Description</h2><div>Bit 0: switch on</div></div></body></html>
            """);
        File.WriteAllText(Path.Combine(AppConfig.Paths.HelpContentOdFolder, "OD_6041_00.html"), "<html><body><p>no topic body</p></body></html>");
        var help = new HelpServiceAdvanced(null);

        Assert.Equal("Switches the power state machine.", help.GetOdDescription(0x6040));
        // The reduced copy keeps the page head and the topic body only.
        string reduced = File.ReadAllText(Path.Combine(AppConfig.Paths.HelpContentOdFolder, "OD_6040_00_reduced.html"));
        Assert.Contains("<title>6040h Controlword</title>", reduced);
        Assert.DoesNotContain("Menu", reduced);
        Assert.Equal(string.Empty, help.GetOdDescription(0x6041));
    }

    [Fact]
    public void AskedTopicIsItsReducedPageAndBackReturnsToTheTopicBefore()
    {
        Directory.CreateDirectory(AppConfig.Paths.HelpContentOdFolder);
        foreach (string name in new[] { "6060h Modes of operation", "607Ah Target position" })
        {
            File.WriteAllText(Path.Combine(AppConfig.Paths.HelpContentOdFolder, $"OD_{name[..4].ToLowerInvariant()}_00.html"),
                $"<html><head><title>{name}</title></head><body><div class=\"wh_topic_content body\"><h1>{name}</h1></div></body></html>");
        }
        var help = new HelpServiceAdvanced(new ObjectDictionaryService());

        string first = help.LoadHelpTopic("od_6060_00");
        Assert.Contains("<title>6060h Modes of operation</title>", File.ReadAllText(first));
        Assert.Equal(0x6060, help.CurrentHelpInfo.OdIndex);
        string second = help.LoadHelpTopic("OD_607A_00");
        Assert.Contains("607Ah Target position", File.ReadAllText(second));

        Assert.Equal(first, help.HistoryMoveBack());
        Assert.Equal(0x6060, help.CurrentHelpInfo.OdIndex);
        Assert.Empty(help.History);
        // A topic that names no object clears the current one.
        Assert.Equal(string.Empty, help.LoadHelpTopic("index"));
        Assert.Null(help.CurrentHelpInfo);
    }
}
