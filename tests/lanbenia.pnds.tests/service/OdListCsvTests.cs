/*
 * Exports key/value pairs to a temporary CSV file in the KeyValue shape, then imports it back. It
 * checks that there are no errors and that every key and value returns unchanged and in the same
 * order.
 */
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree.shared;
using lanbenia.techbase.translation;
using System.Resources;

namespace lanbenia.pnds.tests.service;

public class OdListCsvTests
{
    [Fact]
    public void AnExportedOdListIsImportedWithTheSameValues()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        try
        {
            // The column names come from the service's resources, as the start sets them.
            TranslationSource.Instance = new TranslationSource(new List<ResourceManager> { lanbenia.pnds.service.Properties.Resources.ResourceManager });
            // One key is hex text and one value contains a comma and a space, so the round trip
            // must keep both as whole fields.
            var items = new[] { new PnDKeyValuePair("0", "Not ready"), new PnDKeyValuePair("0x10", "Fault, reset needed") };

            OdListCsvService.ExportToCsv(file, items, OdListCsvShape.KeyValue);
            List<PnDKeyValuePair> imported = OdListCsvService.ImportFromCsv(file, OdListCsvShape.KeyValue, out List<string> errors);

            Assert.Empty(errors);
            Assert.Equal(items.Select(i => (i.Key, i.Value)), imported.Select(i => (i.Key, i.Value)));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
