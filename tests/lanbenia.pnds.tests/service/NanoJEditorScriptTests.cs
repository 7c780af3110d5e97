using lanbenia.pnds.service.modules.nanoj;

namespace lanbenia.pnds.tests.service;

// The script calls the NanoJ editor is driven with; text goes into template literals, escaped.
public class NanoJEditorScriptTests
{
    [Fact]
    public void AMarkerGivesTheSameCallEachTimeAndKeepsItsPath()
    {
        var marker = new NanoJCodeMarker { FilePath = @"C:\ws\main.cpp", CodeLine = 3, Message = "missing ;", Type = "error" };

        string call = NanoJCommandsJavaScript.GetForJS_addMarkerToTab(marker);

        Assert.Equal(@"addMarkerToTab(`C:\\ws\\main.cpp`, 3, `missing ;`, `error`);", call);
        Assert.Equal(call, NanoJCommandsJavaScript.GetForJS_addMarkerToTab(marker));
        Assert.Equal(@"C:\ws\main.cpp", marker.FilePath);
    }
}
