namespace lanbenia.pnds.core;

public static class Utils
{
    /// <summary>
    /// Returns the prefix of a release version (i.e. prior to any letter-number specifications).
    /// E.g. valid release version tags are "3.1.4", "3.2.0-beta01", "3.2.0-beta20", "3.2.0-beta20-3e9fad02fe-1f007a7a07-20250201".
    /// "3.2.0" is returned in each case.
    /// </summary>
    public static string? ReduceVersion(this string? version)
    {
        // A null input or one without a hyphen is returned unchanged. Otherwise the text is cut at
        // the first hyphen, and "-x" gives an empty string.
        if (version?.Contains('-') != true)
        {
            return version;
        }

        return version.Substring(0, version.IndexOf('-'));
    }

   
}
