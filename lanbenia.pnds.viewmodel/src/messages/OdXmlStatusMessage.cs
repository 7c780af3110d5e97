/*
 * Message carrying one byte status value, which can be reassigned after construction.
 */
namespace lanbenia.pnds.viewmodel.messages;

public class OdXmlStatusMessage
{
    public OdXmlStatusMessage(byte statusBrush)
    {
        StatusBrush = statusBrush;
    }

    public byte StatusBrush { get; set; }
}
