/*
 * Payload-free message the device search step sends to go back.
 */
namespace lanbenia.pnds.viewmodel.application.startup.guided
{
    public class DeviceSearchBackNavigationMessage
    {
    }
}
