using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using lanbenia.pnds.model.persistance.tree;
using Serilog;
using lanbenia.pnds.model.startup.guided;
using lanbenia.pnds.service.files;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

/// <summary>
/// Builds the deterministic structure preview of a template without creating any system.
/// No domain object, tree or updater is involved: the template file is read and projected.
/// </summary>
internal static class TemplateStructureBuilder
{
    /// <summary>
    /// Builds the structure preview of the given template. The blank template (and a missing
    /// template) yields an empty system preview. An unreadable template yields an empty system
    /// preview as well, because the structure is a preview and must never block the wizard.
    /// </summary>
    public static TemplateStructureNode BuildRoot(SystemTemplatesService systemTemplatesService,
        SystemTemplateInfo template, string systemName)
    {
        var root = new TemplateStructureNode { Name = systemName, Kind = TemplateStructureNodeKind.System };

        // The blank template has nothing to read, so the file service is not called for it.
        if (template == null || template.TemplateId == "__blank__")
            return root;

        try
        {
            var templatePortable = systemTemplatesService.GetTemplateFileBase64(template.TemplateId);
            // The service hands the template over as Base64; a malformed string throws
            // FormatException, which the catch below turns into an empty preview.
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(templatePortable));
            var systemData = JsonSerializer.Deserialize<SystemDataItem>(json);
            if (systemData == null)
                return root;

            var children = new List<TemplateStructureNode>();
            // Missing lists in the template are treated as empty, so absent sections add no nodes.
            foreach (var group in systemData.ModuleGroups ?? new List<ModulesGroupDataItem>())
            {
                children.Add(new TemplateStructureNode
                {
                    Name = ToDisplayText(group.Name),
                    Kind = TemplateStructureNodeKind.ModuleGroup,
                    Children = (group.Modules ?? new List<ModuleDataItem>()).Select(BuildModuleNode).ToList()
                });
            }
            // Ungrouped modules follow all module groups, so they always appear after the groups
            // at the root level.
            foreach (var module in systemData.Modules ?? new List<ModuleDataItem>())
                children.Add(BuildModuleNode(module));
            // Children are assigned only after the whole template was projected, so a failure
            // part-way leaves the root empty rather than half-filled.
            root.Children = children;
        }
        catch (Exception ex)
        {
            // Any failure while fetching, decoding or parsing lands here, so the wizard sees the
            // root with no children instead of an error.
            Log.Warning(ex, "Failed to build the structure preview for template '{TemplateId}'", template.TemplateId);
        }

        return root;
    }

    private static TemplateStructureNode BuildModuleNode(ModuleDataItem module)
    {
        var children = (module.PropertiesGroups ?? new List<PropertiesGroupDataItem>())
            .Select(BuildPropertiesGroupNode).ToList();
        return new TemplateStructureNode
        {
            Name = ToDisplayText(module.Name),
            Kind = TemplateStructureNodeKind.Module,
            Children = children
        };
    }

    private static TemplateStructureNode BuildPropertiesGroupNode(PropertiesGroupDataItem group)
    {
        // Only controls that define a description appear as a parameter; everything else is a
        // technical element of the template.
        var parameters = (group.ParameterControls ?? new List<ModuleEntryDataItem>())
            .Concat(group.ComplexControls ?? new List<ModuleEntryDataItem>())
            .Concat(group.CommunicationControls ?? new List<ModuleEntryDataItem>())
            .Where(c => !string.IsNullOrWhiteSpace(c.Description))
            .ToList();
        return new TemplateStructureNode
        {
            Name = ToDisplayText(group.Name),
            Kind = TemplateStructureNodeKind.ControlGroup,
            Children = parameters.Select(BuildParameterNode).ToList()
        };
    }

    private static TemplateStructureNode BuildParameterNode(ModuleEntryDataItem control)
    {
        return new TemplateStructureNode { Name = ToDisplayText(control.Description), Kind = TemplateStructureNodeKind.Parameter };
    }

    /// <summary>Converts the template multi-line layout into inline display text: the text is
    /// trimmed and every run of two or more whitespace characters becomes a single space.</summary>
    internal static string ToDisplayText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        // Example: "  Motor\n   speed  " becomes "Motor speed". A single tab or newline between
        // words is kept as it is, since only runs of two or more are replaced.
        return WhitespaceRuns.Replace(text.Trim(), " ");
    }

    /// <summary>
    /// The 100 ms match timeout makes a slow match throw RegexMatchTimeoutException instead of
    /// stalling; inside BuildRoot that is caught and yields an empty preview.
    /// </summary>
    private static readonly Regex WhitespaceRuns = new Regex(@"\s{2,}", RegexOptions.None, TimeSpan.FromMilliseconds(100));
}
