using System.Globalization;
using System.Text.RegularExpressions;

namespace lanbenia.techbase.numeric
{
	/// <summary>
	/// Parse numeric literal values which can be decimal, float and/or hexadecimal format.
	/// </summary>
	public static class NumericLiteral
	{
		/// <summary>
		/// An optional '-', then either 0x or 0X with hex digits, or digits with an optional
		/// fraction. No '+', whitespace, exponent or group separators are allowed. A match taking
		/// over 100 ms times out.
		/// </summary>
		public static readonly Regex NumericValuePattern = new Regex(
			@"^-?(0[xX][0-9a-fA-F]+|[0-9]+(\.[0-9]+)?)$",
			RegexOptions.Compiled,
			TimeSpan.FromMilliseconds(100));

		private const string HexPrefix = "0x";

		/// <summary>
		/// Converts the specified string value to its decimal number equivalent.
		/// </summary>
		/// <param name="text">A string value representing a numerica value in decimal, hexadecimal or float format.</param>
		/// <param name="value">When this method returns, contains a decimal number equivalent to the value contained
		/// in result. result contains a 0 (zero) if the conversion failed.</param>
		/// <returns>true if result was converted successfully; otherwise, false.</returns>
		public static bool TryParse(string text, out decimal value)
		{
			value = default(decimal);
			if (string.IsNullOrEmpty(text) || !IsMatch(text))
			{
				return false;
			}

			// The sign is stripped so the hex prefix test sees "0x" first.
			bool isNegative = text[0] == '-';
			ReadOnlySpan<char> valueSpan = isNegative
				? text.AsSpan(1)
				: text.AsSpan();

			if (valueSpan.StartsWith(HexPrefix.AsSpan(), StringComparison.OrdinalIgnoreCase))
			{
				// More than 16 hex digits overflow ulong and return false. The sign is applied
				// afterwards, so "-0xFF" gives -255.
				if (!ulong.TryParse(valueSpan.Slice(HexPrefix.Length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ulong hexUlong))
				{
					return false;
				}

				value = isNegative
					? -(decimal)hexUlong
					: (decimal)hexUlong;
				return true;
			}

			// Parses the full text including the sign. Invariant culture makes '.' the separator,
			// so "1.5" gives 1.5 on any locale.
			return decimal.TryParse(
				text,
				NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
				CultureInfo.InvariantCulture,
				out value);
		}

		private static bool IsMatch(string text)
		{
			try
			{
				return NumericValuePattern.IsMatch(text);
			}
			catch (RegexMatchTimeoutException)
			{
				// A timeout counts as non-numeric.
				return false;
			}
		}
	}
}
