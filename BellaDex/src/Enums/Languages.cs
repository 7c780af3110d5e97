namespace BellaDex.Enums
{
    /// <summary>
    /// The languages the editor knows; the numbers are the ones MyTextEditor maps.
    /// </summary>
    public enum Languages
    {
        None = 0,
        C = 1,
        CSharp = 2,
        NanoJ = 3
    }
}
