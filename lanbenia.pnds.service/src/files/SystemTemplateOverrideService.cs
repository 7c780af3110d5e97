/*
 * Writes exported per-control override values into the matching controls of a system, drawing the
 * inputs from product attribute values in the data store. ApplyOverridesAsync flattens the
 * system's controls into a map keyed by ID and pairs each override with its control. It then
 * fetches the attribute values for the controller and motor devices in one batch. For each pair,
 * ResolveValue picks the motor value, the controller value or a default and may pass it through a
 * math expression, and ApplyValueToControl converts the result and writes it into the control's
 * first data entry. Any fallbacks are collected and returned, except those expected for a
 * controller-only control when no motor device is given.
 */
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.epim;
using lanbenia.pnds.service.epim;
using lanbenia.techbase.data;
using Serilog;

namespace lanbenia.pnds.service.files;

/// <summary>
/// Applies <see cref="ControlOverrideExport"/> entries to a (possibly refreshed) system,
/// using EPIM attribute values to feed the per-control math expressions.
/// </summary>
public class SystemTemplateOverrideService
{
    /// <summary>
    /// Data store used for the variant and attribute queries; FetchAttributeLookupCoreAsync is the
    /// only code that calls it.
    /// </summary>
    private readonly IDataStoreService _epimService;

    public SystemTemplateOverrideService(IDataStoreService epimService)
    {
        _epimService = epimService;
    }

    /// <summary>
    /// Returns None when there is nothing to apply, when no override matches a control, or when no
    /// reportable fallback occurred. Otherwise it lists each control that received a default value.
    /// Defaults are written to the controls too, so a reported control still changes.
    /// </summary>
    public async Task<TemplateOverrideResult> ApplyOverridesAsync(SystemDataItem? system,
        List<ControlOverrideExport>? overrides, string? controllerDeviceName, string? motorDeviceName,
        CancellationToken ct = default)
    {
        // Guard against null inputs so callers can pass through unconditionally.
        if (system is null || overrides is null || overrides.Count == 0)
        {
            return TemplateOverrideResult.None;
        }

        // Grouping before ToDictionary keeps the first control found when the same ID appears more
        // than once, so duplicates never throw. FlattenControls' order decides which one wins.
        var controlById = FlattenControls(system)
            .GroupBy(c => c.ID)
            .ToDictionary(g => g.Key, g => g.First());

        var applicable = new List<(ControlOverrideExport Override, ModuleEntryDataItem Control)>();
        foreach (var ov in overrides)
        {
            // ControlID is a string, so a value that is not a GUID is skipped just like a control
            // that is no longer present.
            if (!Guid.TryParse(ov.ControlID, out var controlId) || !controlById.TryGetValue(controlId, out var control))
            {
                // Overrides whose target control is no longer part of the (possibly rebuilt)
                // system are simply skipped - nothing to apply and nothing to warn about.
                continue;
            }

            applicable.Add((ov, control));
        }

        if (applicable.Count == 0)
        {
            return TemplateOverrideResult.None;
        }

        // One fetch covers all applicable overrides, so the data store is queried at most twice
        // per call, however many overrides there are.
        var attributeLookup = await FetchAttributeLookupAsync(applicable.Select(a => a.Override),
            controllerDeviceName, motorDeviceName, ct);
        // The reason is chosen once for the whole batch: after a failed fetch, every missing value
        // is reported as DatabaseUnavailable instead of AttributeNotFound.
        var fallbackReason = attributeLookup.DatabaseUnavailable
            ? OverrideFallbackReason.DatabaseUnavailable
            : OverrideFallbackReason.AttributeNotFound;

        var fallbacks = new List<OverrideFallback>();

        foreach (var (ov, control) in applicable)
        {
            var resolved = ResolveValue(ov, attributeLookup.Values, controllerDeviceName, motorDeviceName, fallbackReason);
            // The value is written before the fallback check, so a template default still replaces
            // the control's current value.
            ApplyValueToControl(control, resolved.Value);

            if (resolved.Fallback is not null && !IsExpectedWithoutMotor(ov, resolved.Fallback.Value, motorDeviceName))
            {
                fallbacks.Add(new OverrideFallback(control.ID, DescribeControl(control), resolved.Fallback.Value));
            }
        }

        return fallbacks.Count == 0 ? TemplateOverrideResult.None : new TemplateOverrideResult(fallbacks);
    }

    /// <summary>
    /// Exports only capture the controller attribute for controller-only controls.
    /// That is not a broken motor lookup, so the user should not be told to recheck
    /// the motor device/configuration for such a control.
    /// </summary>
    private static bool IsExpectedWithoutMotor(ControlOverrideExport overrideExport, OverrideFallbackReason reason,
        string? motorDeviceName)
    {
        // Only a missing attribute with no motor device given can be expected, so database
        // failures and parse errors are always reported.
        if (reason != OverrideFallbackReason.AttributeNotFound || !string.IsNullOrEmpty(motorDeviceName))
        {
            return false;
        }

        // With separate attributes, the fallback is expected only when the export has no
        // controller attribute. With a shared attribute, it is expected only when TargetType is
        // not Controller, because the lookup then targeted the absent motor device.
        return !overrideExport.SameAttributeForMotorAndController
            ? string.IsNullOrEmpty(overrideExport.ControllerAttribute)
            : !string.Equals(overrideExport.TargetType, ControllerTargetType, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Falls back from Description to Name to the ID text, and treats whitespace-only text as
    /// missing.
    /// </summary>
    private static string DescribeControl(ModuleEntryDataItem control)
    {
        if (!string.IsNullOrWhiteSpace(control.Description))
        {
            return control.Description.Trim();
        }

        return !string.IsNullOrWhiteSpace(control.Name) ? control.Name.Trim() : control.ID.ToString();
    }

    /// <summary>
    /// Takes modules from the system and from its module groups, turns every null collection into
    /// an empty one, and yields parameter, complex and communication controls in that order for
    /// each properties group.
    /// </summary>
    private static IEnumerable<ModuleEntryDataItem> FlattenControls(SystemDataItem system)
    {
        IEnumerable<PropertiesGroupDataItem> propertiesGroups = (system.Modules ?? new List<ModuleDataItem>())
            .Concat((system.ModuleGroups ?? new List<ModulesGroupDataItem>()).SelectMany(g => g.Modules ?? new List<ModuleDataItem>()))
            .SelectMany(m => m.PropertiesGroups ?? new List<PropertiesGroupDataItem>());

        return propertiesGroups.SelectMany(pg =>
            (pg.ParameterControls ?? new List<ModuleEntryDataItem>())
            .Concat(pg.ComplexControls ?? new List<ModuleEntryDataItem>())
            .Concat(pg.CommunicationControls ?? new List<ModuleEntryDataItem>()));
    }

    /// <summary>
    /// Requests both Attribute and ControllerAttribute of every override on every device.
    /// Cancellation propagates, while any other exception is logged and becomes an empty lookup
    /// marked DatabaseUnavailable.
    /// </summary>
    private async Task<AttributeLookup> FetchAttributeLookupAsync(IEnumerable<ControlOverrideExport> overrides,
        string? controllerDeviceName, string? motorDeviceName, CancellationToken ct)
    {
        var result = new Dictionary<(string Product, string Attribute), string>();
        // The null-forgiving operators only satisfy the list type; the following Where removes
        // null and empty names. Distinct merges the two names when both devices are the same
        // product.
        var productNames = new List<string> { controllerDeviceName!, motorDeviceName! }
            .Where(n => !string.IsNullOrEmpty(n))
            .Distinct()
            .ToList();
        var attributeNames = overrides
            .SelectMany(controlOverride => new[] { controlOverride.Attribute, controlOverride.ControllerAttribute })
            .Where(a => !string.IsNullOrEmpty(a))
            .Distinct()
            .ToList();
        // With nothing to query, the result is an empty lookup that is not marked unavailable, so
        // missing values later count as AttributeNotFound.
        if (productNames.Count == 0 || attributeNames.Count == 0)
        {
            return new AttributeLookup(result, false);
        }

        try
        {
            return new AttributeLookup(await FetchAttributeLookupCoreAsync(productNames, attributeNames, result, ct),
                false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Warning(ex,
                "Failed to resolve EPIM attribute overrides for {ControllerDevice}/{MotorDevice} - falling back to template default values",
                controllerDeviceName, motorDeviceName);
            // A failed fetch always yields no values at all.
            return new AttributeLookup(new Dictionary<(string Product, string Attribute), string>(), true);
        }
    }

    /// <summary>
    /// Runs two queries. It finds the variants whose product number matches any device name, then
    /// fetches the requested attributes belonging to those variants. The matched values are
    /// collected into the passed-in dictionary, which is also returned.
    /// </summary>
    private async Task<Dictionary<(string Product, string Attribute), string>> FetchAttributeLookupCoreAsync(
        List<string> productNames, List<string> attributeNames,
        Dictionary<(string Product, string Attribute), string> result, CancellationToken ct)
    {
        // Each device name becomes one equality filter on productNr inside the Or list.
        var productFilter = new Filter
        {
            Field = "productNr",
            Or = productNames.Select(n => new Filter { Field = "productNr", Eq = n }).ToList()
        };

        // The same "de" argument is passed to both data store queries.
        var variants = await _epimService.GetVariantsAsync("de", productFilter, ct);

        var variantByProductName = new Dictionary<string, string>();
        foreach (var name in productNames)
        {
            // A variant matches on either Name or ProductNr, and the first match wins. A device
            // without a variant, or whose variant has no UniqueId, gets no values.
            var variant = variants.FirstOrDefault(v => v.Name == name || v.ProductNr == name);
            if (variant?.UniqueId != null)
            {
                variantByProductName[name] = variant.UniqueId;
            }
        }

        // Without any variant the attribute query is skipped and the result stays empty.
        if (variantByProductName.Count == 0)
        {
            return result;
        }

        var parentUniqueIds = variantByProductName.Values.Distinct().ToList();
        // The filter requires a parent in the variant set and a name in the attribute set. Exact
        // (variant, name) pairs are matched in memory afterwards.
        var attributeFilter = new Filter
        {
            Field = "ParentUniqueId",
            And =
            [
                new Filter { Field = "parentUniqueId", Or = parentUniqueIds.Select(id => new Filter { Field = "parentUniqueId", Eq = id }).ToList() },
                new Filter { Field = "name", Or = attributeNames.Select(n => new Filter { Field = "name", Eq = n }).ToList() }
            ]
        };

        var attributes = await _epimService.GetAttributesAsync("de", attributeFilter, ct);

        var valueByUniqueIdAndName = new Dictionary<(string ParentUniqueId, string Name), string>();
        foreach (var attribute in attributes)
        {
            if (attribute.ParentUniqueId == null || attribute.Name == null)
            {
                continue;
            }

            // Only the first value of an attribute is used.
            string? rawValue = attribute.Values?.FirstOrDefault()?.ValueString;
            if (IsNumericDatatype(attribute.Datatype))
            {
                rawValue = ExtractNumericValue(rawValue);
            }

            // A NUMBER value that cannot be parsed is dropped here. ResolveValue then treats it as
            // missing, not as a parse error. A later attribute with the same parent and name
            // overwrites an earlier one.
            if (rawValue != null)
            {
                valueByUniqueIdAndName[(attribute.ParentUniqueId, attribute.Name)] = rawValue;
            }
        }

        GetAttributeValues(result, productNames, attributeNames, variantByProductName, valueByUniqueIdAndName);

        return result;
    }

    /// <summary>
    /// Translates variant IDs back to the device names used as keys. If the controller and the
    /// motor resolve to the same variant, both keys receive the same value.
    /// </summary>
    private static void GetAttributeValues(Dictionary<(string Product, string Attribute), string> result,
        List<string> productNames, List<string> attributeNames, Dictionary<string, string> variantByProductName,
        Dictionary<(string ParentUniqueId, string Name), string> valueByUniqueIdAndName)
    {
        foreach (string productName in productNames)
        {
            if (!variantByProductName.TryGetValue(productName, out string? parentUniqueId))
            {
                continue;
            }

            foreach (string attributeName in attributeNames)
            {
                if (valueByUniqueIdAndName.TryGetValue((parentUniqueId, attributeName), out string? value))
                {
                    result[(productName, attributeName)] = value;
                }
            }
        }
    }

    // Any other TargetType describes the motor attribute, so the controller attribute is only
    // used as the primary source when TargetType names it explicitly.
    private const string ControllerTargetType = "Controller";

    /// <summary>
    /// With a shared attribute, TargetType selects the single device to read. With separate
    /// attributes, both are read. Example: TargetType "Max", motor value "3" and controller value
    /// "5" are both transformed, and PickMinMax returns "5".
    /// </summary>
    private static ResolvedValue ResolveValue(ControlOverrideExport controlOverride,
        Dictionary<(string Product, string Attribute), string> attributesByVariant, string? controllerDeviceName,
        string? motorDeviceName, OverrideFallbackReason missingReason)
    {
        if (controlOverride.SameAttributeForMotorAndController)
        {
            // Motor and controller share the same attribute and the device to query is decided
            // by TargetType. A controller-only control (TargetType "Controller") never triggers
            // a motor lookup.
            string? sourceProduct = string.Equals(controlOverride.TargetType, ControllerTargetType, StringComparison.OrdinalIgnoreCase)
                ? controllerDeviceName
                : motorDeviceName;

            // The shared attribute is read only from the selected device, and a miss never retries
            // the other one.
            string? rawValue = GetValue(attributesByVariant, sourceProduct, controlOverride.Attribute);
            if (rawValue is null)
            {
                return new ResolvedValue(controlOverride.DefaultValue, missingReason);
            }

            // A shared attribute always uses the motor parsing settings and DefaultValue, even
            // when read from the controller.
            return Transform(rawValue, controlOverride.MotorAdditionalParsing, controlOverride.MotorMathExpression, controlOverride.DefaultValue);
        }

        string? motorRaw = GetValue(attributesByVariant, motorDeviceName, controlOverride.Attribute);
        string? controllerRaw = GetValue(attributesByVariant, controllerDeviceName, controlOverride.ControllerAttribute);

        // The null-forgiving operators hold because these are only called after the matching raw
        // value was checked for null.
        ResolvedValue ResolveMotor() => Transform(motorRaw!, controlOverride.MotorAdditionalParsing, controlOverride.MotorMathExpression, controlOverride.DefaultValue);
        ResolvedValue ResolveController() => Transform(controllerRaw!, controlOverride.ControllerAdditionalParsing, controlOverride.ControllerMathExpression, controlOverride.ControllerDefaultValue);

        if (motorRaw is not null && controllerRaw is not null)
        {
            if (string.Equals(controlOverride.TargetType, ControllerTargetType, StringComparison.OrdinalIgnoreCase))
            {
                return ResolveController();
            }

            if (string.Equals(controlOverride.TargetType, "Min", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(controlOverride.TargetType, "Max", StringComparison.OrdinalIgnoreCase))
            {
                var motor = ResolveMotor();
                var controller = ResolveController();
                string picked = PickMinMax(motor.Value, controller.Value, controlOverride.TargetType);
                // If one side's expression fails, its default value takes part in the comparison.
                // The motor's fallback reason is reported first.
                return new ResolvedValue(picked, motor.Fallback ?? controller.Fallback);
            }

            // Any TargetType other than Controller, Min or Max prefers the motor value when both
            // exist.
            return ResolveMotor();
        }

        // When only one value exists, that value is used whatever TargetType says.
        if (motorRaw is not null)
        {
            return ResolveMotor();
        }

        if (controllerRaw is not null)
        {
            return ResolveController();
        }

        // With neither value found, the default matching TargetType is used, and the reason comes
        // from the fetch outcome.
        string fallbackValue = string.Equals(controlOverride.TargetType, ControllerTargetType, StringComparison.OrdinalIgnoreCase)
            ? controlOverride.ControllerDefaultValue
            : controlOverride.DefaultValue;
        return new ResolvedValue(fallbackValue, missingReason);
    }

    /// <summary>
    /// ParseError is reported only when expression evaluation fails. An unparsed raw value is
    /// always accepted as is.
    /// </summary>
    private static ResolvedValue Transform(string rawValue, bool additionalParsing, string? mathExpression, string defaultValue)
    {
        string? evaluated = ApplyParsing(rawValue, additionalParsing, mathExpression);
        return evaluated is null
            ? new ResolvedValue(defaultValue, OverrideFallbackReason.ParseError)
            : new ResolvedValue(evaluated, null);
    }

    /// <summary>
    /// A missing device or attribute name returns null, so a device that was not given never
    /// matches anything.
    /// </summary>
    private static string? GetValue(Dictionary<(string Product, string Attribute), string> lookup, string? productName, string? attributeName)
    {
        if (string.IsNullOrEmpty(productName) || string.IsNullOrEmpty(attributeName))
        {
            return null;
        }

        return lookup.TryGetValue((productName, attributeName), out string? value) ? value : null;
    }

    /// <summary>
    /// The expression runs only when the flag is set and the expression is not blank; otherwise the
    /// raw value passes through unchanged.
    /// </summary>
    private static string? ApplyParsing(string rawValue, bool additionalParsing, string? mathExpression)
    {
        if (!additionalParsing || string.IsNullOrWhiteSpace(mathExpression))
        {
            return rawValue;
        }

        return EvaluateMathExpression(mathExpression, rawValue);
    }

    /// <summary>
    /// Every "#" is replaced by the raw value text and the result is evaluated by
    /// DataTable.Compute. Example: "# * 10" with "3" becomes "3 * 10", giving 30. Any exception
    /// returns null, which Transform turns into ParseError.
    /// </summary>
    private static string? EvaluateMathExpression(string expression, string rawValue)
    {
        try
        {
            string expanded = expression.Replace("#", rawValue);
            object? result = new DataTable().Compute(expanded, null);
            return Convert.ToString(result, CultureInfo.InvariantCulture);
        }
        catch
        {
            return null;
        }
    }

    // Bit attribute values may arrive as labels instead of the raw 0/1. Translate them back
    // to 0/1 against the control's bit entry labels, or from plain "true"/"false".
    private static string? NormalizeBooleanLikeValue(string? value, ObjectDictionaryBitDataItem? bitEntry)
    {
        // A blank value returns null, which leaves the caller's value unchanged.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // A value equal to the false label maps to "0". Otherwise label matching is a
        // case-insensitive substring test, and the true label is checked first. A value
        // containing both labels therefore maps to "1".
        if (bitEntry is not null)
        {
            if (!string.IsNullOrWhiteSpace(bitEntry.FalseBitLabel) &&
                string.Equals(value.Trim(), bitEntry.FalseBitLabel.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return "0";
            }
            if (!string.IsNullOrWhiteSpace(bitEntry.TrueBitLabel) &&
                value.Contains(bitEntry.TrueBitLabel.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return "1";
            }

            if (!string.IsNullOrWhiteSpace(bitEntry.FalseBitLabel) &&
                value.Contains(bitEntry.FalseBitLabel.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return "0";
            }
        }

        // The plain words are compared exactly apart from case, without trimming.
        if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
        {
            return "1";
        }

        if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
        {
            return "0";
        }

        // Null means unrecognised, and the caller then keeps its original value.
        return null;
    }

    private static bool IsNumericDatatype(string? datatype)
    {
        // Only the datatype NUMBER, compared without regard to case, gets numeric extraction.
        return string.Equals(datatype, "NUMBER", StringComparison.OrdinalIgnoreCase);
    }

    // EPIM ValueString for NUMBER datatypes may carry extra characters around the value.
    // Keep only digits, minus signs and the radix point.
    private static string? ExtractNumericValue(string? rawValue)
    {
        if (rawValue is null)
        {
            return null;
        }

        // Example: "12.5 mm" keeps "12.5", which parses to 12.5. If no usable characters remain,
        // the empty string fails to parse and null is returned.
        if (!double.TryParse(new string(rawValue.Where(c => char.IsDigit(c) || c == '.' || c == '-').ToArray()),
            NumberStyles.Any, CultureInfo.InvariantCulture, out double parsed))
        {
            return null;
        }

        // Reformatting normalises the text, so "007" becomes "7".
        return parsed.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Picks min or max of two numeric strings, comparing as numbers (InvariantCulture)
    /// but returning the matching raw string unchanged. A value that cannot be parsed
    /// loses to the other one.
    /// </summary>
    private static string PickMinMax(string a, string b, string mode)
    {
        // On a tie the first argument wins, and if neither string parses, the second one is
        // returned.
        bool parsedA = double.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out double dblA);
        bool parsedB = double.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out double dblB);
        if (!parsedA)
        {
            return b;
        }

        if (!parsedB)
        {
            return a;
        }

        // Any mode other than Min, which ResolveValue only passes as Max, selects the larger
        // value.
        if (string.Equals(mode, "Min", StringComparison.OrdinalIgnoreCase))
        {
            return dblA <= dblB ? a : b;
        }

        return dblA >= dblB ? a : b;
    }

    /// <summary>
    /// Only the first data entry is written, through its Value property found by reflection. Null
    /// values and controls without entries are ignored.
    /// </summary>
    private static void ApplyValueToControl(ModuleEntryDataItem control, string? resolvedValue)
    {
        if (resolvedValue is null || control.DataEntries is null || control.DataEntries.Count == 0)
        {
            return;
        }

        var entry = control.DataEntries[0];

        // Resolve the entry's Value CLR type from the property declaration itself. Entries
        // without a Value property resolve to null and are left untouched.
        var valueProperty = entry.GetType().GetProperty("Value");
        var propertyType = valueProperty?.PropertyType;
        // Byte array values cannot take a parsed number or string, so they are skipped with a
        // warning.
        if (propertyType is null || propertyType == typeof(byte[]))
        {
            Log.Warning("Skipping control override for control '{ControlId}': unsupported value type '{ValueType}'",
                control.ID, entry.ValueType);
            return;
        }

        // Only the bit entries need label translation (from their TrueBitLabel / FalseBitLabel).
        string? normalizedValue = resolvedValue;
        // Bit entries are identified either by the U8 or BOOLEAN type or by their class. Label matching
        // only works for the class, and plain U8 and BOOLEAN entries still accept "true" and "false".
        if ((entry.ValueType is ObjectEntryDataType.U8 or ObjectEntryDataType.BOOLEAN) || entry is ObjectDictionaryBitDataItem)
        {
            ObjectDictionaryBitDataItem? bitEntry = entry as ObjectDictionaryBitDataItem;
            // If no label matches, the resolved text is kept, so plain numbers still reach the
            // conversion below.
            normalizedValue = NormalizeBooleanLikeValue(normalizedValue, bitEntry) ?? normalizedValue;
        }

        try
        {
            object convertedValue;
            if (propertyType == typeof(string))
            {
                // String properties take the normalised text without any numeric check.
                convertedValue = normalizedValue!;
            }
            else
            {
                // Convert through double and round to the nearest integer so the device
                // receives a clean whole number.
                if (!double.TryParse(normalizedValue, NumberStyles.Any, CultureInfo.InvariantCulture,
                        out double numericValue))
                {
                    Log.Warning("Skipping control override for control '{ControlId}': value '{Value}' is not numeric",
                        control.ID, resolvedValue);
                    return;
                }

                // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
                // 4. A value outside the target type's range makes ChangeType throw, and the catch
                // below logs it.
                double roundedValue = Math.Round(numericValue);
                convertedValue = Convert.ChangeType(roundedValue, propertyType, CultureInfo.InvariantCulture);
            }

            // valueProperty is non-null here because a null property was rejected together with a
            // null property type.
            valueProperty!.SetValue(entry, convertedValue);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to apply resolved value '{Value}' to control '{ControlId}'", resolvedValue, control.ID);
        }
    }

    /// <summary>
    /// DatabaseUnavailable is true only when the fetch threw; its Values are then empty.
    /// </summary>
    private sealed record AttributeLookup(
        Dictionary<(string Product, string Attribute), string> Values,
        bool DatabaseUnavailable);

    /// <summary>
    /// A null Fallback means Value was computed from a data store value and needs no report.
    /// </summary>
    private readonly record struct ResolvedValue(string Value, OverrideFallbackReason? Fallback);
}
