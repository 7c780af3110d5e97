/*
 * Bundles firmware and binary bytes, an object dictionary, a release string and SPS configuration
 * files, that list starting empty.
 */
using lanbenia.pnds.model.files;
using System.Collections.Generic;

namespace lanbenia.pnds.service.files.objects;

public class AssetInformation
{
    public byte[] Firmware { get; set; }
    public byte[] Binary { get; set; }
    public List<SpsConfigFile> SpsConfigurations { get; set; } = new();
    public ObjectDictionaryFile ObjectDictionary { get; set; }
    public string Release { get; set; }
}
