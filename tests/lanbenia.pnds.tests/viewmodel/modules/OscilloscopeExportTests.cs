using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The oscilloscope's data export: OscilloscopeViewModel's export command hands each enabled
// channel's curve (OscilloscopePlotData: name and samples) to IOscilloscopeService.ExportOscilloscopeData.
// The channel and settings entries hold WPF colours, so the curves here carry only what the export reads.
public class OscilloscopeExportTests
{
    private sealed record Curve(string Name, List<IObjectDictionaryEntryMeasuredValue> Data) : IOscilloscopePlotData
    {
        public OscilloscopeChannelDataEntry Channel => null!;
        public OscilloscopeSettingsDataEntry Settings => null!;
    }

    [Fact]
    public void EachCurveIsAColumnPairAndAShorterCurveLeavesItsCellsEmpty()
    {
        string file = Path.GetTempFileName();
        try
        {
            var curves = new List<IOscilloscopePlotData>
            {
                new Curve("Position", [new ObjectDictionaryEntryMeasuredValue(0, 10), new ObjectDictionaryEntryMeasuredValue(5, -20)]),
                new Curve("Statusword", [new ObjectDictionaryEntryMeasuredValue(0, 0x27)])
            };

            Assert.True(new OscilloscopeService(null).ExportOscilloscopeData(curves, file));
            Assert.Equal(new[] { "Position time;Position;Statusword time;Statusword", "0;10;0;39", "5;-20;;" }, File.ReadAllLines(file));
            Assert.False(new OscilloscopeService(null).ExportOscilloscopeData(curves, Path.Combine(file, "not a folder", "data.csv")));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
