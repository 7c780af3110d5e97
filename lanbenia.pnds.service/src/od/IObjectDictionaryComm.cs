namespace lanbenia.pnds.service.od;

/// <summary>
/// Interface serving as a simplified communication layer for communication between
/// NanoJ Generators and the presentation layer.
/// </summary>
public interface IObjectDictionaryComm
{
    /// <summary>
    /// Has to be called before generators use the accessor, because the accessor is handed in and
    /// not created here.
    /// </summary>
    void SetObjectDictionaryAccessor(ObjectDictionaryAccessor accessor);
}
