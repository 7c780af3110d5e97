/*
 * Serializable holder of five nullable strings describing a package: its name, version, license,
 * license link and project usage.
 */
namespace lanbenia.pnds.model.project.about {
    [Serializable]
    public class ApplicationComponentInformation {
        public string? PackageName { get; set; }
        public string? Version { get; set; }
        public string? License { get; set; }
        public string? LicenseUrl { get; set; }
        public string? UsedInProjects { get; set; }
    }
}
