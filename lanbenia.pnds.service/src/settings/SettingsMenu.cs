using System.Collections.Generic;

namespace lanbenia.pnds.service.settings
{
    /// <summary>
    /// A node of the settings menu: its options and its sub-menus. Admin menus show in admin mode
    /// only.
    /// </summary>
    public class SettingsMenu
    {
        public string Name { get; set; } = string.Empty;

        public bool IsAdmin { get; set; }

        public List<SettingsOption> Options { get; set; } = new();

        public List<SettingsMenu> Children { get; set; } = new();
    }
}
