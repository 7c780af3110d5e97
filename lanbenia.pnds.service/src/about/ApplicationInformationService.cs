/*
 * Builds the About window's component list from the assemblies loaded at call time whose names
 * carry an own prefix. For each of them it gathers every outside assembly it references, grouped
 * by name and version, and leaves out framework references by prefix. Release data is handed
 * straight through from the cloud asset service.
 */
using lanbenia.pnds.model.project.about;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.files.objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.about;

/// <summary>
/// What the About window lists: the outside components the program's assemblies reference, with
/// their versions and the assemblies that use them, and the releases the cloud offers.
/// </summary>
public class ApplicationInformationService : IApplicationInformationService
{
    /// <summary>
    /// These are matched as plain ordinal prefixes, so any name that merely begins with one of them
    /// counts as own.
    /// </summary>
    private static readonly string[] OwnPrefixes = ["lanbenia", "BellaDex"];
    private static readonly string[] FrameworkPrefixes =
        ["System", "Microsoft.Win32", "Microsoft.CSharp", "Microsoft.VisualBasic", "mscorlib", "netstandard", "WindowsBase", "PresentationCore", "PresentationFramework", "UIAutomation", "ReachFramework", "Accessibility"];

    private readonly ICloudAssetService _cloudAssetService;

    public ApplicationInformationService(ICloudAssetService cloudAssetService)
    {
        _cloudAssetService = cloudAssetService;
    }

    public List<ApplicationComponentInformation> LoadComponents()
    {
        // Keyed by name and version, so a package referenced in two versions yields two rows. The
        // SortedSet keeps each using assembly listed once and in ordinal order.
        var users = new Dictionary<(string Name, string Version), SortedSet<string>>();
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => IsOwn(a.GetName().Name)))
        {
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies().Where(r => !IsOwn(r.Name) && !IsFramework(r.Name)))
            {
                // A reference without a version is keyed with an empty version string.
                var key = (reference.Name, reference.Version?.ToString() ?? string.Empty);
                if (!users.TryGetValue(key, out SortedSet<string> names))
                {
                    users[key] = names = new SortedSet<string>();
                }

                names.Add(assembly.GetName().Name);
            }
        }

        // Rows are sorted by package name ignoring case, and the users become one text, e.g.
        // "lanbenia.a, lanbenia.b".
        return users.OrderBy(u => u.Key.Name, StringComparer.OrdinalIgnoreCase)
            .Select(u => new ApplicationComponentInformation
            {
                PackageName = u.Key.Name,
                Version = u.Key.Version,
                UsedInProjects = string.Join(", ", u.Value),
            })
            .ToList();
    }

    public Task<List<ReleaseInfo>> LoadReleaseInfos() => _cloudAssetService.GetAllReleases();

    private static bool IsOwn(string name) => OwnPrefixes.Any(p => name.StartsWith(p, StringComparison.Ordinal));

    /// <summary>
    /// Matches a prefix exactly or as a dotted namespace: "System" and "System.Text.Json" are
    /// framework, "SystemX" is not.
    /// </summary>
    private static bool IsFramework(string name) => FrameworkPrefixes.Any(p => name == p || name.StartsWith(p + ".", StringComparison.Ordinal));
}
