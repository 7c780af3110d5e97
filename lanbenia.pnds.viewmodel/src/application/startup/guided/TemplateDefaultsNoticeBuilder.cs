/*
 * Turns a template creation result into a single notice about systems whose default values fell
 * back, or returns null when there is nothing to report. The affected systems are split into those
 * whose database was unavailable, named together in one line, and the rest, which get one line
 * each listing their parameter names. Each block is followed by a blank line, and the text ends
 * with a fixed check message.
 */
using System.Linq;
using System.Text;
using lanbenia.pnds.service.files;
using lanbenia.pnds.viewmodel.Properties;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

/// <summary>
/// Builds the user-facing notice for hyperlinked systems whose default values could not be
/// loaded in full (database unavailable or incomplete).
/// </summary>
internal static class TemplateDefaultsNoticeBuilder
{
    /// <summary>
    /// Caps the parameter list per system so the MessageBox stays readable.
    /// </summary>
    private const int MaxParametersPerSystem = 8;

    /// <summary>
    /// Gets the message text, or <c>null</c> when no system used any fallback.
    /// </summary>
    public static string? Build(TemplateCreationResult result)
    {
        // A null result or one without fallbacks yields null, so the caller can show nothing.
        if (result == null || !result.HasFallbacks)
        {
            return null;
        }

        var affectedSystems = result.Systems.Where(static system => system.Result.HasFallbacks).ToList();
        var databaseUnavailableSystems =
            affectedSystems.Where(static system => system.Result.DatabaseUnavailable).ToList();
        // The remaining affected systems had the database but still lacked some values.
        var databaseAvailableSystems = affectedSystems.Except(databaseUnavailableSystems).ToList();

        var message = new StringBuilder();

        if (databaseUnavailableSystems.Count > 0)
        {
            message.AppendLine(string.Format(
                Resources.GuidedStartupViewModel_DefaultValuesDatabaseUnavailableMessage,
                string.Join(", ", databaseUnavailableSystems.Select(static system => system.SystemName))));
            message.AppendLine();
        }

        if (databaseAvailableSystems.Count > 0)
        {
            message.AppendLine(Resources.GuidedStartupViewModel_DefaultValuesMissingMessage);
            foreach (var system in databaseAvailableSystems)
            {
                message.AppendLine(string.Format(
                    Resources.GuidedStartupViewModel_DefaultValuesSystemLine,
                    system.SystemName,
                    DescribeParameters(system.Result)));
            }

            message.AppendLine();
        }

        message.Append(Resources.GuidedStartupViewModel_DefaultValuesCheckMessage);

        return message.ToString();
    }

    private static string DescribeParameters(TemplateOverrideResult result)
    {
        // Distinct keeps a control that fell back several times from being listed more than once.
        var displayNames = result.Fallbacks
            .Select(static fallback => fallback.ControlName)
            .Distinct()
            .ToList();

        var described = string.Join(", ", displayNames.Take(MaxParametersPerSystem));
        // Example: 11 distinct names give the first 8 joined, passed with the count 3 to the "and
        // more" format; with 8 or fewer names the plain joined list is returned.
        if (displayNames.Count <= MaxParametersPerSystem)
        {
            return described;
        }

        return string.Format(
            Resources.GuidedStartupViewModel_DefaultValuesAndMore,
            described,
            displayNames.Count - MaxParametersPerSystem);
    }
}
