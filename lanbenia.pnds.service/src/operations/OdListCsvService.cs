using System.Data;
using System.IO;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.shared;
using PnDKeyValuePair = lanbenia.pnds.service.tree.shared.PnDKeyValuePair;
using lanbenia.techbase.filesystem;
using lanbenia.techbase.translation;
using lanbenia.wpfbase.converters;
using System.Globalization;

namespace lanbenia.pnds.service.operations
{
    /// <summary>
    /// Imports, exports and validates the entries/ranges of an OD list parameter as semicolon separated
    /// CSV files. Column names are taken from the translation resources in <see cref="TranslationSource"/>,
    /// keeping the header columns translatable and consistent with the UI.
    /// </summary>
    public static class OdListCsvService
    {
        private const string SeparatorChar = ";";

        /// <summary>
        /// Imports the content of a CSV file for an OD list parameter. The value/range and the text columns
        /// are required, the color and bold columns are optional.
        /// </summary>
        public static List<PnDKeyValuePair> ImportFromCsv(string filePath, OdListCsvShape shape, out List<string> errors)
        {
            return ImportFromCsv(filePath, shape, out errors, out _);
        }

        /// <summary>
        /// Imports the content of a CSV file for an OD list parameter. The value/range and the text columns
        /// are required, the color and bold columns are optional. The header row establishes the column
        /// names; columns which are not found by their name are taken from the remaining columns in order.
        /// <paramref name="warnings"/> reports deviations from the expected CSV format which still allow the
        /// import to succeed (e.g. columns which were not found by their name).
        /// </summary>
        public static List<PnDKeyValuePair> ImportFromCsv(string filePath, OdListCsvShape shape,
            out List<string> errors, out List<string> warnings)
        {
            errors = [];
            warnings = [];

            try
            {
                var table = CsvReader.LoadCsvFileToDatatable(filePath, SeparatorChar, out var loadErrors, true);
                errors.AddRange(loadErrors);

                var requiredKeys = shape == OdListCsvShape.ColoredRange
                    ? new[] { nameof(Resources.OdListCsv_MinRangeColumn), nameof(Resources.OdListCsv_MaxRangeColumn), nameof(Resources.OdListCsv_TextColumn) }
                    : new[] { nameof(Resources.OdListCsv_OdValueColumn), nameof(Resources.OdListCsv_TextColumn) };

                var requiredColumns = ResolveRequiredColumns(table, requiredKeys, errors, warnings);
                // An empty array means errors were already recorded, so no rows are produced.
                if (requiredColumns.Length == 0)
                {
                    return [];
                }
                // This check runs only after columns have been resolved, because an unnamed file
                // is detected by the names the resolver chose.
                if (IsHeaderRowData(requiredColumns))
                {
                    InsertHeaderRowAsData(table, filePath);
                    warnings.Add("The first row holds no column names and is imported as data.");
                }

                // The text key is always last in requiredKeys, so the last resolved column is the
                // text column for every shape.
                var textColumn = requiredColumns[^1];
                if (shape == OdListCsvShape.ColoredRange)
                {
                    var minColumn = requiredColumns[0];
                    var maxColumn = requiredColumns[1];
                    string? colorColumn = ResolveOptionalColumn(table, nameof(Resources.OdListCsv_ColorColumn));
                    string? boldColumn = ResolveOptionalColumn(table, nameof(Resources.OdListCsv_BoldColumn));
                    return [.. table.Rows.Cast<DataRow>().Select(row => ApplyOptionalColorAndBold(new ColorRangeProperty
                    {
                        MinRange = TryParseNullableInt((string)row[minColumn]),
                        MaxRange = TryParseNullableInt((string)row[maxColumn]),
                        RangeDescription = (string)row[textColumn],
                    }, row, colorColumn, boldColumn))];
                }

                var odValueColumn = requiredColumns[0];
                if (shape == OdListCsvShape.ColoredEntry)
                {
                    string? colorColumn = ResolveOptionalColumn(table, nameof(Resources.OdListCsv_ColorColumn));
                    string? boldColumn = ResolveOptionalColumn(table, nameof(Resources.OdListCsv_BoldColumn));
                    return [.. table.Rows.Cast<DataRow>().Select(row => ApplyOptionalColorAndBold(new ColorRangeProperty
                    {
                        EntryValue = (string)row[odValueColumn],
                        RangeDescription = (string)row[textColumn],
                    }, row, colorColumn, boldColumn))];
                }

                return [.. table.Rows.Cast<DataRow>().Select(row => new PnDKeyValuePair((string)row[odValueColumn], (string)row[textColumn]))];
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidCastException or FormatException)
            {
                errors.Add($"The CSV file could not be read: {ex.Message}");
                return [];
            }
        }

        /// <summary>
        /// Removes entries/ranges which are out of the parameter data type's value range (non-matching values are
        /// skipped), describing every skipped row in <paramref name="skippedRowMessages"/>. For parameters which
        /// are not of a numeric data type no value is considered out of range.
        /// </summary>
        public static List<PnDKeyValuePair> ValidateRange(IReadOnlyList<PnDKeyValuePair> items,
            ObjectEntryDataType dataType, OdListCsvShape shape, out List<string> skippedRowMessages)
        {
            skippedRowMessages = [];
            // For non-numeric data types all rows are kept, even those whose values do not parse
            // as numbers.
            if (!ValueConverter.IsNumericDataType(dataType))
            {
                // no data type dependent ranges exist, so nothing is out of range
                return [.. items];
            }

            // The limits are long, so every int range bound and every parsed OD number can be
            // compared without overflow.
            var (min, max) = OscilloscopeChannelDataEntry.GetODAddressRange(dataType, false);
            var result = new List<PnDKeyValuePair>();
            for (var index = 0; index < items.Count; index++)
            {
                // Row numbers are 1-based data rows and do not count the header, matching the
                // other skip messages.
                var rowNumber = index + 1;
                var item = items[index];
                var keepRow = shape == OdListCsvShape.ColoredRange
                    ? IsColoredRangeInRange((ColorRangeProperty)item, min, max, rowNumber, skippedRowMessages)
                    : IsScalarValueInRange(item, shape, min, max, rowNumber, skippedRowMessages);
                if (keepRow)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        private static bool IsColoredRangeInRange(ColorRangeProperty colorRange, long min, long max, int rowNumber, List<string> skippedRowMessages)
        {
            // A null bound comes from an unparsable or out-of-int cell. The message names the
            // missing side or sides, and both must be present before they are compared.
            if (colorRange.MinRange is not int minRange || colorRange.MaxRange is not int maxRange)
            {
                var missingColumn = colorRange.MinRange is null
                    ? (colorRange.MaxRange is null ? "minimum and maximum" : "minimum")
                    : "maximum";
                skippedRowMessages.Add($"Row {rowNumber}: {missingColumn} is not a valid number.");
                return false;
            }

            if (minRange > maxRange)
            {
                skippedRowMessages.Add($"Row {rowNumber}: minimum ({minRange}) is greater than maximum ({maxRange}).");
                return false;
            }

            // Both bounds are checked against the data type limits, because a range may lie wholly
            // outside the limits even when min <= max.
            if (minRange < min || minRange > max || maxRange < min || maxRange > max)
            {
                skippedRowMessages.Add($"Row {rowNumber}: range {minRange}..{maxRange} is out of range for the " +
                    $"parameter's data type (expected between {min} and {max}).");
                return false;
            }

            return true;
        }

        private static bool IsScalarValueInRange(PnDKeyValuePair item, OdListCsvShape shape, long min, long max,
            int rowNumber, List<string> skippedRowMessages)
        {
            var odValue = shape == OdListCsvShape.ColoredEntry
                ? ((ColorRangeProperty)item).EntryValue
                : item.Key;
            if (!ListItemsArranger.TryParseOdNumber(odValue, out var value))
            {
                skippedRowMessages.Add($"Row {rowNumber}: '{odValue}' is not a valid number.");
                return false;
            }

            if (value < min || value > max)
            {
                skippedRowMessages.Add($"Row {rowNumber}: value {value} is out of range for the parameter's " +
                    $"data type (expected between {min} and {max}).");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the required column names of a CSV file, joined by the separator.
        /// </summary>
        public static string GetRequiredColumnsDescription(OdListCsvShape shape)
        {
            var textColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_TextColumn)];
            return shape == OdListCsvShape.ColoredRange
                ? string.Join(SeparatorChar,
                    TranslationSource.Instance[nameof(Resources.OdListCsv_MinRangeColumn)],
                    TranslationSource.Instance[nameof(Resources.OdListCsv_MaxRangeColumn)],
                    textColumn)
                : string.Join(SeparatorChar,
                    TranslationSource.Instance[nameof(Resources.OdListCsv_OdValueColumn)],
                    textColumn);
        }

        /// <summary>
        /// Exports an OD list's entries/ranges to a semicolon separated CSV file. Texts which spreadsheet
        /// programs would interpret as formulas are exported as text.
        /// </summary>
        public static void ExportToCsv(string filePath, IEnumerable<PnDKeyValuePair> items, OdListCsvShape shape)
        {
            var textColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_TextColumn)];
            if (shape == OdListCsvShape.ColoredRange)
            {
                var minRangeColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_MinRangeColumn)];
                var maxRangeColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_MaxRangeColumn)];
                var colorColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_ColorColumn)];
                var boldColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_BoldColumn)];
                CsvWriter.WriteCsvFile(filePath, SeparatorChar, [minRangeColumn, maxRangeColumn, textColumn, colorColumn, boldColumn],
                    items.Cast<ColorRangeProperty>().Select(i => new[] { i.MinRange?.ToString(CultureInfo.InvariantCulture), i.MaxRange?.ToString(CultureInfo.InvariantCulture),
                        SanitizeForCsvFormula(i.RangeDescription), i.RangeColorString, i.RangeIsBolded.ToString() }));
                return;
            }

            var odValueColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_OdValueColumn)];
            if (shape == OdListCsvShape.ColoredEntry)
            {
                var colorColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_ColorColumn)];
                var boldColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_BoldColumn)];
                CsvWriter.WriteCsvFile(filePath, SeparatorChar, [odValueColumn, textColumn, colorColumn, boldColumn],
                    items.Cast<ColorRangeProperty>().Select(i => new[] { i.EntryValue, SanitizeForCsvFormula(i.RangeDescription),
                        i.RangeColorString, i.RangeIsBolded.ToString() }));
                return;
            }

            var rows = items.Select(i => new[] { i.Key, SanitizeForCsvFormula(i.Value) });
            CsvWriter.WriteCsvFile(filePath, SeparatorChar, [odValueColumn, textColumn], rows);
        }

        /// <summary>
        /// Makes exported cell values safe against the formula injection of spreadsheet programs: values
        /// starting with a sign or a formula character would be treated as formulas when the CSV file is
        /// opened. Prefixing with a ' forces the cells to be interpreted as text (the single quote itself is
        /// dropped on display).
        /// </summary>
        private static string? SanitizeForCsvFormula(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value[0] switch
            {
                '\t' or '\r' or '+' or '-' or '=' or '@' => "'" + value,
                _ => value
            };
        }

        /// <summary>
        /// Resolves the columns to the required header-row keys. An explicit column name match always wins;
        /// otherwise the first unmatched column, in document order, supplies the column a required key is
        /// missing. A column taken this way for a value/range key must hold mostly OD values.
        /// </summary>
        private static string[] ResolveRequiredColumns(DataTable table, string[] requiredKeys, List<string> errors, List<string> warnings)
        {
            var columns = requiredKeys.Select(key => ResolveOptionalColumn(table, key)).ToArray();
            if (columns.All(column => column is not null))
            {
                return columns!;
            }

            // With fewer columns than required keys, positional filling cannot succeed, so every
            // key not found by name is reported and the import stops.
            if (table.Columns.Count < requiredKeys.Length)
            {
                for (var i = 0; i < requiredKeys.Length; i++)
                {
                    if (columns[i] is null)
                    {
                        errors.Add($"CSV file is missing the required '{TranslationSource.Instance[requiredKeys[i]]}' column.");
                    }
                }
                return [];
            }

            // Columns already matched by name are excluded, so no column is handed to two keys;
            // the queue keeps document order, so leftover columns fill missing keys from left to
            // right.
            var unmatchedColumns = new Queue<string>(
                from DataColumn column in table.Columns
                where !columns.Contains(column.ColumnName)
                select column.ColumnName);
            for (var i = 0; i < requiredKeys.Length; i++)
            {
                if (columns[i] is not null)
                {
                    continue;
                }

                // Dequeue cannot run dry here: the column count is at least the number of required
                // keys, and each matched key uses up at most one distinct column, so enough
                // unmatched columns remain.
                columns[i] = unmatchedColumns.Dequeue();
                // The last required key is always the text column, so a column taken by position
                // for it is not checked for numbers; only value/range columns must pass
                // HoldsMostlyOdValues.
                if (i < requiredKeys.Length - 1 && !HoldsMostlyOdValues(table, columns[i]!))
                {
                    errors.Add($"CSV file is missing the required '{TranslationSource.Instance[requiredKeys[i]]}' column: " +
                        $"column {table.Columns.IndexOf(columns[i]) + 1} ('{columns[i]}') does not hold OD values.");
                    return [];
                }
                warnings.Add($"Column {table.Columns.IndexOf(columns[i]) + 1} ('{columns[i]}') was not recognised " +
                    $"and is used as the '{TranslationSource.Instance[requiredKeys[i]]}' column.");
            }

            return columns!;
        }

        /// <summary>
        /// Checks whether more than half of the non-empty rows of a column, counting its header as well when
        /// the header is an OD value itself, hold OD (numeric) values, distinguishing OD value columns from
        /// text columns.
        /// </summary>
        private static bool HoldsMostlyOdValues(DataTable table, string column)
        {
            var types = table.Rows.Cast<DataRow>()
                .Where(row => row.ItemArray.Any(cell => !string.IsNullOrWhiteSpace(cell as string)))
                .ToList();
            bool TryParseOd(string? value) => ListItemsArranger.TryParseOdNumber(value, out _);

            var numericTypeCount = types.Count(row => TryParseOd(row[column] as string));
            var columnHoldsOdValues = TryParseOd(column);
            // The header counts as one extra row only when it parses as an OD value, so a
            // headerless file is judged on all its values. Example: header "5" and rows 1, 2,
            // "abc", 4 give (4+1)*2 = 10 > 4+1 = 5, so the column counts as OD values; strict
            // "more than half" means a 2-of-4 split fails.
            return (numericTypeCount + (columnHoldsOdValues ? 1 : 0)) * 2 > types.Count + (columnHoldsOdValues ? 1 : 0);
        }

        /// <summary>
        /// Checks whether the column name found in the CSV header row is not really a column name but the first
        /// data-like value of a CSV file without headers (all predecessor columns hold OD values).
        /// </summary>
        private static bool IsHeaderRowData(string[] requiredColumns)
        {
            // All columns except the text column (the last one) must parse as OD values. A header
            // like "1;10;Low" then means the file has no header row, and that line would otherwise
            // be lost as column names.
            return requiredColumns[..^1].All(column => ListItemsArranger.TryParseOdNumber(column, out _));
        }

        /// <summary>
        /// Inserts the first CSV line, which holds no column names but already data-like values, as data row 1.
        /// </summary>
        private static void InsertHeaderRowAsData(DataTable table, string filePath)
        {
            // The first line is read again from the file because the table turned it into column
            // names. The first non-empty line is taken, assuming the loader skips blank lines the
            // same way. It is split on the plain separator, so quoted cells holding a separator
            // split differently than in the loader.
            var firstLine = File.ReadLines(filePath).FirstOrDefault(line => !string.IsNullOrEmpty(line)) ?? string.Empty;
            var dataRow = table.NewRow();
            var cells = firstLine.Split(SeparatorChar);
            // Both bounds apply: a short first line leaves the trailing cells at their default,
            // and extra cells beyond the table's columns are dropped.
            for (var i = 0; i < table.Columns.Count && i < cells.Length; i++)
            {
                dataRow[i] = cells[i];
            }
            table.Rows.InsertAt(dataRow, 0);
        }

        /// <summary>
        /// Gets the CSV column name of the translation resource <paramref name="resourceKey"/> in the current
        /// UI language, falling back to the English name and then to <c>null</c>.
        /// </summary>
        private static string? ResolveOptionalColumn(DataTable table, string resourceKey)
        {
            var translatedColumn = TranslationSource.Instance[resourceKey];
            if (table.Columns.Contains(translatedColumn))
            {
                return translatedColumn;
            }

            // The English resource is used as a fallback, so a file exported under one UI language
            // still imports after the language changes.
            var englishColumn = Resources.ResourceManager.GetString(resourceKey, CultureInfo.GetCultureInfo("en-US"));
            return englishColumn is not null && table.Columns.Contains(englishColumn) ? englishColumn : null;
        }

        private static int? TryParseNullableInt(string value)
        {
            // The value is parsed as a wider number and narrowed only inside the int range.
            // Out-of-range or invalid text becomes null, which ValidateRange later reports as "not
            // a valid number" rather than throwing.
            return ListItemsArranger.TryParseOdNumber(value, out var number) && number is >= int.MinValue and <= int.MaxValue
                ? (int)number
                : null;
        }

        /// <summary>
        /// Applies an optional color and bold column (when present) onto an entry/range.
        /// </summary>
        private static ColorRangeProperty ApplyOptionalColorAndBold(ColorRangeProperty item, DataRow row,
            string? colorColumn, string? boldColumn)
        {
            if (colorColumn is not null)
            {
                // Only a color that converts to something other than Color.Empty replaces the
                // item's color; unreadable color text leaves the default unchanged.
                var color = ColorHtmlStringConverter.ConvertColorFromString((string)row[colorColumn]);
                if (color != System.Drawing.Color.Empty)
                {
                    item.RangeColor = color;
                }
            }

            // Bold text that bool.TryParse rejects, such as "yes" or an empty cell, leaves the
            // default instead of failing the row.
            if (boldColumn is not null && bool.TryParse((string)row[boldColumn], out var isBolded))
            {
                item.RangeIsBolded = isBolded;
            }

            return item;
        }

        /// <summary>
        /// Gets a help text for creating the CSV file: header columns, meaning and an example row.
        /// </summary>
        public static string GetFormatHelp(OdListCsvShape shape)
        {
            var columns = GetRequiredColumnsDescription(shape);
            var intro = string.Format(TranslationSource.Instance["OdListCsv_FormatHelp_Intro"], SeparatorChar, columns);
            var columnMeaning = BuildColumnMeaning(shape);
            var exampleHeading = TranslationSource.Instance["OdListCsv_FormatHelp_ExampleHeading"];
            var exampleRow1 = BuildExampleRow(shape, true);
            var exampleRow2 = BuildExampleRow(shape, false);
            var exampleBlock = string.Join(Environment.NewLine, columns, exampleRow1, exampleRow2);
            var excelSteps1 = TranslationSource.Instance["OdListCsv_FormatHelp_ExcelSteps1"];
            var excelSteps2 = TranslationSource.Instance["OdListCsv_FormatHelp_ExcelSteps2"];

            var lines = new List<string>
            {
                intro,
                columnMeaning,
                string.Empty,
                exampleHeading,
                string.Empty,
                exampleBlock,
                string.Empty,
                excelSteps1,
                excelSteps2
            };
            if (shape != OdListCsvShape.KeyValue)
            {
                var colorColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_ColorColumn)];
                var boldColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_BoldColumn)];
                lines.Add(string.Empty);
                lines.Add(string.Format(TranslationSource.Instance["OdListCsv_FormatHelp_OptionalColorBold"], colorColumn, boldColumn));
            }
            lines.Add(string.Empty);
            lines.Add(TranslationSource.Instance["OdListCsv_FormatHelp_SkippedRows"]);
            return string.Join(Environment.NewLine, lines);
        }

        private static string BuildColumnMeaning(OdListCsvShape shape)
        {
            var textColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_TextColumn)];
            if (shape == OdListCsvShape.ColoredRange)
            {
                var minRangeColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_MinRangeColumn)];
                var maxRangeColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_MaxRangeColumn)];
                return string.Format(TranslationSource.Instance["OdListCsv_FormatHelp_ColumnMeaningRange"],
                    minRangeColumn, maxRangeColumn, textColumn);
            }

            var odValueColumn = TranslationSource.Instance[nameof(Resources.OdListCsv_OdValueColumn)];
            return string.Format(TranslationSource.Instance["OdListCsv_FormatHelp_ColumnMeaningKeyValue"],
                odValueColumn, textColumn);
        }

        private static string BuildExampleRow(OdListCsvShape shape, bool isFirstRow)
        {
            var textValue = TranslationSource.Instance[isFirstRow ? "OdListCsv_ExampleText1" : "OdListCsv_ExampleText2"];
            if (shape == OdListCsvShape.ColoredRange)
            {
                var minValue = isFirstRow ? "1" : "11";
                var maxValue = isFirstRow ? "10" : "20";
                return string.Join(SeparatorChar, minValue, maxValue, textValue);
            }

            var odValue = isFirstRow ? "1" : "2";
            return string.Join(SeparatorChar, odValue, textValue);
        }

        /// <summary>
        /// Removes entries/ranges which duplicate an existing list's entries/ranges or earlier rows of the file
        /// itself (entries by their value and text, ranges by their minimum and maximum), describing every
        /// skipped row in <paramref name="skippedRowMessages"/>.
        /// </summary>
        public static List<PnDKeyValuePair> RemoveDuplicates(IReadOnlyList<PnDKeyValuePair> items,
            OdListCsvShape shape, IReadOnlyList<PnDKeyValuePair> existingItems, out List<string> skippedRowMessages)
        {
            skippedRowMessages = [];
            // Existing items seed the same set that collects file rows, so one Add both rejects
            // clashes with the list and rejects repeats of earlier rows. Row numbers in messages
            // are 1-based.
            var existingKeys = new HashSet<string>(existingItems.Select(i => GetDuplicateKey(i, shape)));
            var result = new List<PnDKeyValuePair>();
            for (var index = 0; index < items.Count; index++)
            {
                var item = items[index];
                var key = GetDuplicateKey(item, shape);
                if (!existingKeys.Add(key))
                {
                    skippedRowMessages.Add($"Row {index + 1}: duplicate value '{key}' was skipped.");
                    continue;
                }
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Groups entries which share an OD value, so these collisions can be reported to the user. Numeric
        /// OD values are normalized so differently notated forms of the same number (e.g. "010" and "10") are
        /// recognized as collision as well. Range lists (<see cref="OdListCsvShape.ColoredRange" />) yield no groups.
        /// </summary>
        public static List<List<PnDKeyValuePair>> FindSharedOdValues(IEnumerable<PnDKeyValuePair> items, OdListCsvShape shape)
        {
            if (shape == OdListCsvShape.ColoredRange)
            {
                return [];
            }
            // Ranges have no single OD value, so range lists return no groups; only groups with
            // more than one entry count as collisions.
            return [.. items.GroupBy(item => GetOdValueIdentity(GetOdValue(item, shape)))
                .Where(group => group.Count() > 1).Select(group => group.ToList())];
        }

        /// <summary>
        /// Removes every entry whose OD value is already assigned to a preceding entry, keeping the first
        /// entry per OD value. Numeric OD values are compared independently of their notation (e.g. "010"
        /// equals "10").
        /// </summary>
        public static List<PnDKeyValuePair> RemoveSharedOdValues(IReadOnlyList<PnDKeyValuePair> items, OdListCsvShape shape)
        {
            // Reference equality is used so that only the later occurrences are removed, even when
            // they compare equal to the first by value. The first entry of each group is kept, as
            // GroupBy preserves the order of first appearance.
            var removed = new HashSet<PnDKeyValuePair>(FindSharedOdValues(items, shape).SelectMany(group => group.Skip(1)),
                ReferenceEqualityComparer.Instance);
            return [.. items.Where(item => !removed.Contains(item))];
        }

        private static string GetOdValue(PnDKeyValuePair item, OdListCsvShape shape)
        {
            return shape == OdListCsvShape.ColoredEntry ? ((ColorRangeProperty)item).EntryValue : item.Key;
        }

        /// <summary>
        /// Normalizes numeric OD values to their decimal number, so duplicate and collision detection compares
        /// numbers. Non-numeric OD values remain literal text.
        /// </summary>
        private static string GetOdValueIdentity(string? odValue)
        {
            // Numbers are normalized to their invariant decimal text, so "010" and "10" both
            // become "10". Text that does not parse stays literal, so differently notated
            // non-numeric values still count as distinct.
            return ListItemsArranger.TryParseOdNumber(odValue, out var number)
                ? number.ToString(CultureInfo.InvariantCulture)
                : odValue!;
        }

        private static string GetDuplicateKey(PnDKeyValuePair item, OdListCsvShape shape)
        {
            return shape switch
            {
                OdListCsvShape.ColoredEntry => GetEntryDuplicateKey((ColorRangeProperty)item),
                OdListCsvShape.ColoredRange => GetRangeDuplicateKey((ColorRangeProperty)item),
                _ => GetKeyValueDuplicateKey(item),
            };
        }

        private static string GetKeyValueDuplicateKey(PnDKeyValuePair item)
        {
            // Both key and text form the key, so the same value with a different text is not
            // removed here; that clash is left to FindSharedOdValues.
            return $"{item.Key}::{item.Value}";
        }

        private static string GetEntryDuplicateKey(ColorRangeProperty entry)
        {
            return $"{entry.EntryValue}::{entry.RangeDescription}";
        }

        private static string GetRangeDuplicateKey(ColorRangeProperty range)
        {
            // Ranges are identified only by min and max, so the same bounds with a different text
            // or color still count as a duplicate. Two ranges whose bounds failed to parse both
            // give "..", so they also collide.
            return $"{range.MinRange}..{range.MaxRange}";
        }
    }
}
