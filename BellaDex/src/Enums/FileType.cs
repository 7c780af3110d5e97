namespace BellaDex.Enums
{
    /// <summary>
    /// How a project file's content is held: text as it is, binary as base64.
    /// </summary>
    public enum FileType
    {
        Binary,
        Text
    }
}
