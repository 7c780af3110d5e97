namespace lanbenia.services.nanoj.model.enums;

/// <summary>
/// Explicit values 512 and 768; Legacy is the LinkerInformation default.
/// </summary>
public enum Version
{
    Legacy = 512,
    V3 = 768,

    // The spelling the service sets; the same value as V3.
    _v3 = V3,
}
