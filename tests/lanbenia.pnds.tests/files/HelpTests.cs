/*
 * Checks that the help service takes an object's description from its page in the OD help folder
 * and writes a reduced copy of that page beside it.
 */
using lanbenia.pnds.core;
using lanbenia.pnds.service.help;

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

        // The text comes from the element after the Function heading, with its surrounding spaces
        // trimmed; the Description section is not taken.
        Assert.Equal("Switches the power state machine.", help.GetOdDescription(0x6040));
        // The reduced copy keeps the page head and the topic body only.
        string reduced = File.ReadAllText(Path.Combine(AppConfig.Paths.HelpContentOdFolder, "OD_6040_00_reduced.html"));
        Assert.Contains("<title>6040h Controlword</title>", reduced);
        Assert.DoesNotContain("Menu", reduced);
        // A page without the topic body element gives an empty string rather than an error.
        Assert.Equal(string.Empty, help.GetOdDescription(0x6041));
    }
}
