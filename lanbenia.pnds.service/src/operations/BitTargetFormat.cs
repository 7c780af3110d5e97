/*
 * Builds and parses text targets that pair a bit-number token with a bit value, written as the
 * token, "|", then "One" or "Zero". TrySplit also accepts a second form that uses "-" with "On" or
 * "Off", and in the "|" form it also takes "On" as true. IsMaskToken only checks for a "0x" prefix
 * and is independent of parsing.
 */
namespace lanbenia.pnds.service.operations;

public static class BitTargetFormat
{
    public const string Separator = "|";
    public const string On = "One";
    public const string Off = "Zero";

    private const string _previousSeparator = "-";
    private const string _previousOn = "On";
    private const string _previousOff = "Off";

    public static string Format(string bitNumberToken,bool bitValue)
    {
        if (string.IsNullOrWhiteSpace(bitNumberToken))
        {
            return string.Empty;
        }

        // The token is neither trimmed nor validated, so Format("3", true) gives "3|One".
        return bitNumberToken + Separator + (bitValue ? On : Off);
    }

    public static bool IsMaskToken(string bitNumberToken)
    {
        return bitNumberToken != null && bitNumberToken.StartsWith("0x",StringComparison.OrdinalIgnoreCase);
    }

    public static bool TrySplit(string input,out string bitNumberToken,out bool bitValue)
    {
        bitNumberToken = string.Empty;
        bitValue = false;

        if (string.IsNullOrWhiteSpace(input))
        {
            return false;
        }

        string trimmed = input.Trim();

        // The "|" form is checked first, so input containing both separators is split on "|". The
        // input must split into exactly two parts: "3|One|x" fails. Any value other than "One" or
        // "On" (case ignored), including an empty one, gives false but still returns true, and the
        // token part may be empty.
        if (trimmed.Contains(Separator,StringComparison.Ordinal))
        {
            string[] parts = trimmed.Split(Separator);

            if (parts.Length != 2)
            {
                return false;
            }

            bitNumberToken = parts[0];
            bitValue = parts[1].Equals(On,StringComparison.OrdinalIgnoreCase)
                       || parts[1].Equals(_previousOn,StringComparison.OrdinalIgnoreCase);
            return true;
        }

        if (trimmed.Contains(_previousSeparator,StringComparison.Ordinal))
        {
            // Splitting at the last "-" lets a token keep its own dashes: "a-b-On" gives token
            // "a-b" and true.
            int separatorIndex = trimmed.LastIndexOf(_previousSeparator,StringComparison.Ordinal);
            string tokenPart = trimmed.Substring(0,separatorIndex);
            string valuePart = trimmed.Substring(separatorIndex + _previousSeparator.Length);

            bool isOn = valuePart.Equals(_previousOn,StringComparison.OrdinalIgnoreCase);
            bool isOff = valuePart.Equals(_previousOff,StringComparison.OrdinalIgnoreCase);

            // Unlike the "|" form, this form requires a non-empty token and a value that is
            // exactly On or Off (case ignored).
            if (string.IsNullOrEmpty(tokenPart) || (!isOn && !isOff))
            {
                return false;
            }

            bitNumberToken = tokenPart;
            bitValue = isOn;
            return true;
        }

        return false;
    }
}
