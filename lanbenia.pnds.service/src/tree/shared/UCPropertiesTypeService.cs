/*
 * Checks key/value pairs coming from a properties view and maps a pair's key to a property type,
 * logging a warning and returning null when the input is unusable.
 */
using lanbenia.pnds.model.enums;
using Serilog;

namespace lanbenia.pnds.service.tree.shared;

public class UCPropertiesTypeService: IUCPropertiesTypeService
{
    public PropertiesType? ParsePropertyTypeDescription(PnDKeyValuePair targetKeyValue)
    {
        // A null pair or a blank key yields null after logging; otherwise the key is looked up as
        // a property type description.
        if (targetKeyValue != null && !string.IsNullOrWhiteSpace(targetKeyValue.Key))
        {
            return PropertiesTypeExtensions.GetTypeFromDescription(targetKeyValue.Key);
        }

        string context = "Properties View";
        Log.Warning(context, $"Unable to find property with the key '{targetKeyValue?.Key}' in '{this}'.");
        return null;
    }
    
    public PnDKeyValuePair ParseTargetKeyValue(object sender)
    {
        // An empty Value passes and only null is refused: a pair with Key "Color" and Value "" is
        // returned, while one with Key " " is not.
        if (sender is PnDKeyValuePair targetKeyValue && 
            !string.IsNullOrWhiteSpace(targetKeyValue.Key) &&
            targetKeyValue.Value != null)
        {
            return targetKeyValue;
        }
        
        Log.Warning("Properties View", $"Unable to validate '{sender}' in '{this}'.");
        return null;
    }
}
