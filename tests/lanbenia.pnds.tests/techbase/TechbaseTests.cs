/*
 * Tests the techbase utilities through their public calls: CSV writing and reading, numeric
 * literal parsing, bit and byte conversion, CRC-32 checksums and double comparison. Each test
 * class stands alone. The CSV tests round-trip through a temporary file or a string, and the CRC
 * test builds the lookup table before any calculation.
 */
using System.Data;
using System.Text;
using lanbenia.techbase.filesystem;
using lanbenia.techbase.math;
using lanbenia.techbase.numeric;
using lanbenia.techbase.utils;

namespace lanbenia.pnds.tests.techbase;

public class CsvTests
{
    [Fact]
    public void WrittenFileReadsBackWithHeaderAndValuesAsWritten()
    {
        // Path.GetTempFileName creates an empty file on disk, so the finally block removes it even
        // when an assertion fails.
        string file = Path.GetTempFileName();
        try
        {
            // The values hold quotes and a comma to check that both come back unchanged with ";"
            // as the separator.
            CsvWriter.WriteCsvFile(file, ";", new[] { "Index", "Name" },
                new[] { new[] { "0x6040", "\"Controlword\"" }, new[] { "0x6041", "Status, word" } });

            // The header line names the columns, and errors gathers problems row by row.
            DataTable table = CsvReader.LoadCsvFileToDatatable(file, ";", out List<string> errors);

            Assert.Empty(errors);
            Assert.Equal(new[] { "Index", "Name" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            // No quoting: quotes stay part of the value, another separator does not split.
            Assert.Equal("\"Controlword\"", table.Rows[0]["Name"]);
            Assert.Equal("Status, word", table.Rows[1]["Name"]);
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Target of LoadCsvString&lt;Row&gt;: the header names Index and Name match these properties.
    /// </summary>
    public class Row
    {
        public string Index { get; set; }
        public string Name { get; set; }
    }

    [Fact]
    public void RowsWithTooManyValuesAreReportedAndSkipped()
    {
        // "2;b;extra" has three values for a two-column header.
        string content = string.Join(Environment.NewLine, "Index;Name", "1;a", "2;b;extra", "3;c");

        List<Row> rows = CsvReader.LoadCsvString<Row>(content, ";", out List<string> errors);

        // That row gives the one error and is dropped, so rows[1] comes from "3;c".
        Assert.Single(errors);
        Assert.Equal(new[] { "1", "3" }, rows.Select(r => r.Index));
        Assert.Equal("c", rows[1].Name);
    }

    [Fact]
    public void RowWithFewerValuesLeavesTheMissingPropertyNull()
    {
        string content = string.Join(Environment.NewLine, "Index;Name", "1", "2;b");

        List<Row> rows = CsvReader.LoadCsvString<Row>(content, ";", out List<string> errors);

        // A short row is no error; the missing Name keeps its default null.
        Assert.Empty(errors);
        Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Index));
        Assert.Null(rows[0].Name);
    }
}

public class NumericLiteralTests
{
    /// <summary>
    /// Attribute arguments cannot be decimal, so the expected value is passed as a double and cast;
    /// each value listed converts exactly.
    /// </summary>
    [Theory]
    [InlineData("42", 42)]
    [InlineData("-0xFF", -255)]
    [InlineData("0X1a", 26)]
    [InlineData("1.5", 1.5)]
    public void ParsesDecimalHexAndFraction(string text, double expected)
    {
        Assert.True(NumericLiteral.TryParse(text, out decimal value));
        Assert.Equal((decimal)expected, value);
    }

    /// <summary>
    /// Rejected inputs include a plus sign, an exponent, leading whitespace, a bare prefix, the
    /// empty string and a 17-digit hex literal.
    /// </summary>
    [Theory]
    [InlineData("+1")]
    [InlineData("1e3")]
    [InlineData(" 1")]
    [InlineData("0x")]
    [InlineData("0x11112222333344445")]
    [InlineData("")]
    public void RejectsWhatThePatternOrRangeExcludes(string text)
    {
        Assert.False(NumericLiteral.TryParse(text, out decimal value));
        // A failed parse still sets the out value, to 0.
        Assert.Equal(0m, value);
    }
}

public class BinaryConvertorTests
{
    [Fact]
    public void EndianBitsAndMasks()
    {
        // ChangeEndian swaps the byte order: 0x1234 becomes 0x3412.
        Assert.Equal((ushort)0x3412, BinaryConvertor.ChangeEndian((ushort)0x1234));
        Assert.Equal(0x78563412u, BinaryConvertor.ChangeEndian(0x12345678ul));
        // Reads 0x12, 0x34 starting at offset 1; with changeEndian the first byte becomes the high
        // byte, giving 0x1234.
        Assert.Equal((ushort)0x1234, BinaryConvertor.ToUInt16(new byte[] { 0, 0x12, 0x34 }, 1, changeEndian: true));
        // Bits count from the least significant: bit 7 of 0x01 gives 0x81, and bit 15 is the top
        // bit of a ushort.
        Assert.Equal((byte)0x81, BinaryConvertor.SetBit((byte)0x01, 7));
        Assert.Equal(0xFFFFFFFEu, BinaryConvertor.ClearBit(0xFFFFFFFFu, 0));
        Assert.True(BinaryConvertor.GetBit((ushort)0x8000, 15));
        // Writes 2 into the field of mask 0x3 shifted left by 4: 0xFF with bits 4-5 cleared is
        // 0xCF, and ORing 0x20 gives 0xEF.
        Assert.Equal(0xEFu, BinaryConvertor.ModifyValueWithBitMask(0xFFu, 2, 0x3, 4));
        // The int overload masks the value: 7 in a two-bit field sets only 3.
        Assert.Equal(0x3F, BinaryConvertor.ModifyValueWithBitMask(0x0F, 7, 0x3, 4));
        // Each byte becomes two uppercase hex digits, leading zeros kept, with no separators.
        Assert.Equal("00AF10", BinaryConvertor.ByteArrayToHexString(new byte[] { 0x00, 0xAF, 0x10 }));
    }
}

public class Crc32Tests
{
    [Fact]
    public void KnownInputGivesKnownChecksum()
    {
        byte[] data = Encoding.ASCII.GetBytes("123456789");

        // Fills the lookup table that CalculateCrc32 walks.
        Crc32.BuildTable();
        // An empty range leaves the initial value; otherwise the table walk equals the plain
        // bitwise MSB-first CRC of 0x04C11DB7 from 0x12345678 over the bytes of the range.
        Assert.Equal(0x12345678, Crc32.CalculateCrc32(data, 0, 0));
        // Reference CRC: each data bit shifts in from the right, and the polynomial is XORed in
        // whenever a set top bit shifts out.
        uint crc = 0x12345678;
        foreach (byte b in data)
        {
            for (int bit = 7; bit >= 0; bit--)
            {
                bool top = (crc & 0x80000000) != 0;
                crc = (crc << 1) | (uint)((b >> bit) & 1);
                if (top) crc ^= 0x04C11DB7;
            }
        }
        // The two leading 9s lie outside offset 2, length 9, so only the nine data bytes are
        // hashed; crc is cast unchecked to compare it with the int result.
        Assert.Equal(unchecked((int)crc), Crc32.CalculateCrc32(new byte[] { 9, 9 }.Concat(data).ToArray(), 2, 9));

        // Word-wise MPEG-2 from 0xFFFFFFFF: a zero word gives 0xC704DD7B.
        Crc32Mpeg2.Reset();
        // Reset comes first because the checksum state is held in static members; offset 4, length
        // 4 feeds the buffer's second zero word.
        Crc32Mpeg2.CalculateChecksum(new byte[8], 4, 4);
        Assert.Equal(0xC704DD7Bu, Crc32Mpeg2.Result);
    }
}

public class DoubleExtensionsTests
{
    [Fact]
    public void ValuesThatDifferOnlyByRoundingAreEqualWithoutAnEpsilon()
    {
        // In doubles 0.1 + 0.2 is 0.30000000000000004, so == would fail here while IsEqual accepts
        // it.
        Assert.True((0.1 + 0.2).IsEqual(0.3));
        Assert.False(0.3.IsEqual(0.31));
    }
}
