using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.service.tree.shared
{
    /// <summary>
    /// Service that provides helpers to map UI properties/events to a
    /// <see cref="PropertiesType"/> value, or string/KeyValuePair based on the object.
    /// </summary>
    public interface IUCPropertiesTypeService
    {
        /// <summary>
        /// Parses a <see cref="PnDKeyValuePair"/> and returns the
        /// corresponding <see cref="PropertiesType"/> or <c>null</c> when unknown.
        /// </summary>
        /// <param name="targetKeyValue"> Instanse if pnd property</param>
        /// <returns>Property type or <c>null</c>.</returns>
        PropertiesType? ParsePropertyTypeDescription(PnDKeyValuePair targetKeyValue);
        /// <summary>
        /// Parser method to retrieve a value of the property type for the parameter instance
        /// </summary>
        /// <param name="sender">Property or object sender </param>
        /// <returns><see cref="PnDKeyValuePair"/></returns>
        PnDKeyValuePair ParseTargetKeyValue(object sender);
    }
}
