/*
 * Wraps one boolean status, set by the constructor and still settable afterwards.
 */
namespace lanbenia.pnds.service.modules.nanoj;

public class NasnoJUploadStatusMessage
{
    public bool Status { get; set; }
    public NasnoJUploadStatusMessage(bool status)
    {
        Status = status;
    }
}
