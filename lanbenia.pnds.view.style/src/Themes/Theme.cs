/*
 * Manages color and font-size themes stored as JSON ".theme" files in one directory, and pushes
 * the chosen theme into the WPF application's resources. Themes are built from fixed color tables
 * and written with Newtonsoft.Json. LoadThemes reads them back and fills in a missing focus-ring
 * color, and other methods find a theme again by its Name. ApplyTheme turns a theme's entries into
 * resources, adding a Brush beside each Color, merges them into Application.Current.Resources,
 * records CurrentTheme and raises ThemeChangedEvent. ThemePath is shared static state read by
 * every file operation, so set it before calling InitDefaultThemes or LoadThemes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using System.IO;

namespace lanbenia.pnds.view.style.Themes {
    public class Theme {
        /// <summary>
        /// Key of the application's focus-ring color brush in the [Colors] section of a theme file.
        /// Themes that omit this entry get a contrast-appropriate default derived from the
        /// background color on load.
        /// </summary>
        public const string FocusRingColorKey = "FocusRingColor";

        private const string BackgroundColorKey = "BackgroundColor";
        private const string LightFocusRingColor = "#FFB45309"; // amber-700: strong contrast on light backgrounds (WCAG >= 3:1)
        private const string DarkFocusRingColor = "#FFFFD54F";  // amber-300: strong contrast on dark backgrounds (WCAG >= 3:1)
        /// <summary>
        /// Threshold on the 0..1 luminance scale; a background below it counts as dark.
        /// </summary>
        private const double DarkBackgroundLuminanceLimit = 0.5;

        /// <summary>
        /// Each key maps to a color string, and ApplyTheme publishes it as a Color resource plus a
        /// Brush resource whose name replaces "Color" with "Brush".
        /// </summary>
        public Dictionary<string, string> Colors { get; set; } = [];
        public Dictionary<string, double> FontSizes { get; set; } = [];

        /// <summary>
        /// Not written to the file; LoadThemes and SaveTheme set it from the file's location.
        /// </summary>
        [JsonIgnore]
        public string Path { get; set; }
        public string Name { get; set; }
        public double ControlsHeight { get; set; }

        /// <summary>
        /// A relative path, so it is resolved against the process's working directory.
        /// </summary>
        public static string ThemePath { get; set; } = "./Theme";

        /// <summary>
        /// Name of the currently applied theme (<see cref="ApplyTheme(string)"/>); null before
        /// any theme has been applied.
        /// </summary>
        public static string CurrentTheme { get; internal set; }

        /// <summary>
        /// Ensures the theme defines the application's focus-ring color. Themes that omit
        /// <see cref="FocusRingColorKey"/> receive a contrast-appropriate default derived from
        /// the background color, so loaded themes always satisfy focus-indicator contrast.
        /// </summary>
        public static void EnsureFocusRingColor(Theme theme) {
            ArgumentNullException.ThrowIfNull(theme);
            // A file containing "Colors": null yields a null dictionary; replacing it with an
            // empty one lets the lookup and insert below work.
            theme.Colors ??= [];
            // An existing entry is kept as is, even when its value is blank.
            if (theme.Colors.ContainsKey(FocusRingColorKey)) {
                return;
            }

            theme.Colors[FocusRingColorKey] = IsDarkBackground(theme.Colors)
                ? DarkFocusRingColor
                : LightFocusRingColor;
        }

        private static bool IsDarkBackground(Dictionary<string, string> colors) {
            // A missing, blank or unparsable background all reach the final return false, so such
            // themes get the light-background ring color.
            if (colors.TryGetValue(BackgroundColorKey, out var value) && !string.IsNullOrWhiteSpace(value)) {
                try {
                    if (ColorConverter.ConvertFromString(value) is Color c) {
                        // Relative luminance (Rec. 709 coefficients), normalized to [0, 1].
                        var luminance = (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) / 255.0;
                        // Example: white (255,255,255) gives 1.0 and is light; gray 128 on every
                        // channel gives 128/255 ≈ 0.502, just above the limit, so also light;
                        // black gives 0 and is dark.
                        return luminance < DarkBackgroundLuminanceLimit;
                    }
                } catch (FormatException) {
                    // Unparsable background color: fall through to the light default.
                }
            }

            return false;
        }

        public static void InitDefaultThemes() {
            if (!Directory.Exists(ThemePath)) {
                Directory.CreateDirectory(ThemePath);
            }

            var light = System.IO.Path.Combine(ThemePath, "lanbenia.light.theme");
            var dark = System.IO.Path.Combine(ThemePath, "lanbenia.dark.theme");
            var blue = System.IO.Path.Combine(ThemePath, "lanbenia.blue.theme");

            // Each default file is written only when absent, so edits to existing files survive,
            // and deleting one brings it back on the next call.
            if (!File.Exists(light)) {
                Theme theme = CreateLightTheme("Light");
                File.WriteAllText(light, JsonConvert.SerializeObject(theme));
            }
            if (!File.Exists(dark)) {
                Theme theme = CreateThemeInternal("Dark", new Dictionary<string, string> {
                    { BackgroundColorKey, "#FF252B30" },
                    { "ShadeColor0", "#FF252B30" },
                    { "ShadeColor1", "#FF4A555F" },
                    { "ShadeColor2", "#FF778087" },
                    { "ShadeColor3", "#FFA4A9AE" },
                    { "PrimaryColor", "#FFF1F2F3" },
                    { "HighlightColor", "#FF5388C6" },
                    { FocusRingColorKey, "#FFFFD54F" },
                    { "InputColor", "#FF000000" },
                    { "WarningColor", "#FFFFB23B" },
                    { "ErrorColor", "#FFFF5630" },
                    { "SuccessColor", "#FF36B37E" }
                });
                File.WriteAllText(dark, JsonConvert.SerializeObject(theme));
            }
            if (!File.Exists(blue)) {
                Theme theme = CreateThemeInternal("Blue", new Dictionary<string, string> {
                    { BackgroundColorKey, "#2B2D39" },
                    { "ShadeColor0", "#3C404B" },
                    { "ShadeColor1", "#FF4A555F" },
                    { "ShadeColor2", "#FF778087" },
                    { "ShadeColor3", "#FFA4A9AE" },
                    { "PrimaryColor", "#FFF1F2F3" },
                    { "HighlightColor", "#284DB8" },
                    { FocusRingColorKey, "#FF5CE1E6" },
                    { "InputColor", "#FF000000" },
                    { "WarningColor", "#FFFFB23B" },
                    { "ErrorColor", "#FFFF5630" },
                    { "SuccessColor", "#FF36B37E" }
                });
                File.WriteAllText(blue, JsonConvert.SerializeObject(theme));
            }
        }

        public static List<Theme> LoadThemes() {
            List<Theme> themes = [];

            try {
                // GetFiles throws if ThemePath does not exist; the outer catch logs this and an
                // empty list is returned.
                foreach (var file in Directory.GetFiles(ThemePath, "*.theme")) {
                    try {
                        // Failures for one file, such as bad JSON or an empty file that
                        // deserializes to null and then fails at the Path assignment, are logged
                        // and only that file is skipped.
                        Theme newTheme = JsonConvert.DeserializeObject<Theme>(File.ReadAllText(file));
                        newTheme.Path = file;
                        EnsureFocusRingColor(newTheme);
                        themes.Add(newTheme);
                    } catch (Exception e) {
                        Console.WriteLine(e.Message);
                    }
                }
            } catch (Exception e) {
                Console.WriteLine(e.Message);
            }

            return themes;
        }

        public static void SaveTheme(Theme theme) {
            // The file name comes from the lower-cased Name. For example, "Dark" writes
            // lanbenia.dark.theme and replaces the default dark file, and names differing only in
            // case share one file.
            theme.Path = System.IO.Path.Combine(ThemePath, "lanbenia." + theme.Name.ToLower() + ".theme");
            File.WriteAllText(theme.Path, JsonConvert.SerializeObject(theme, Newtonsoft.Json.Formatting.Indented));
        }

        public static void DeleteTheme(string name) {
            // The Name stored in the file is compared case-sensitively, and only the first match
            // is deleted.
            Theme theme = LoadThemes().Find(t => t.Name == name);

            if (theme != null) {
                File.Delete(theme.Path);
            }
        }

        public static Theme CreateTheme() {
            string baseName = "new";
            int i = 0;

            string path = System.IO.Path.Combine(ThemePath, "lanbenia." + baseName + ".theme");

            // Example: if lanbenia.new.theme and lanbenia.new_1.theme exist, the loop stops at i =
            // 2. The theme is named "new_2", matching its file, so a later SaveTheme writes back
            // to the same file.
            while (File.Exists(path)) {
                i++;

                path = System.IO.Path.Combine(ThemePath, $"lanbenia.{baseName}_{i}.theme");
            }

            Theme theme = CreateLightTheme(i == 0 ? baseName : baseName + "_" + i);

            // The returned theme's Path is left unset.
            File.WriteAllText(path, JsonConvert.SerializeObject(theme));

            return theme;
        }

        private static Theme CreateLightTheme(string name) {
            return CreateThemeInternal(name, new Dictionary<string, string> {
                { BackgroundColorKey, "#FFF1F2F3" },
                { "ShadeColor0", "#FFF1F2F3" },
                { "ShadeColor1", "#FFC9CCCF" },
                { "ShadeColor2", "#FFA4A9AE" },
                { "ShadeColor3", "#FF4A555F" },
                { "PrimaryColor", "#FF31383E" },
                { "HighlightColor", "#FF87ACD8" },
                { FocusRingColorKey, "#FFB45309" },
                { "InputColor", "#FFFFFFFF" },
                { "WarningColor", "#FFFFB23B" },
                { "ErrorColor", "#FFFF5630" },
                { "SuccessColor", "#FF36B37E" }
            });
        }

        /// <summary>
        /// Every built-in theme gets ControlsHeight 24 and the same five font sizes; only the
        /// colors differ.
        /// </summary>
        private static Theme CreateThemeInternal(string name, Dictionary<string, string> colors) {
            return new Theme() {
                Name = name,
                ControlsHeight = 24,
                Colors = colors,
                FontSizes = new Dictionary<string, double> {
                    { "MinimumFontSize", 9.0 },
                    { "SmallFontSize", 12.0 },
                    { "StandardFontSize", 14.0 },
                    { "BigFontSize", 16.0 },
                    { "HugeFontSize", 20.0 }
                }
            };
        }

        public static bool ApplyTheme(string theme) {
            List<Theme> themes = LoadThemes();

            // With no loadable themes, false is returned and the resources are left untouched.
            if (themes == null || themes.Count == 0) {
                return false;
            }

            // An unknown name falls back to the first loaded theme, which depends on the order
            // GetFiles returned. After this fallback the loop below always finds a match.
            if (!themes.Select(t => t.Name).Contains(theme)) {
                theme = themes[0].Name;
            }

            // If several themes share a name, the first one loaded is applied.
            foreach (var loadedTheme in themes) {
                if (loadedTheme.Name.ToString() == theme) {
                    ResourceDictionary resources = Application.Current.Resources;

                    ResourceDictionary newResources = new ResourceDictionary();

                    foreach (var color in loadedTheme.Colors) {
                        // An invalid color string throws here before anything is merged, because
                        // newResources is added to the application only at the end.
                        var c = ColorConverter.ConvertFromString(color.Value);

                        newResources.Add(color.Key, c);

                        // For example, "BackgroundColor" becomes "BackgroundBrush", the key
                        // GenericResources reads. A key without "Color" maps to itself, and this
                        // second Add throws on the duplicate key.
                        newResources.Add(color.Key.Replace("Color", "Brush"), new SolidColorBrush((Color)c));
                    }

                    newResources.Add("controlsHeight", loadedTheme.ControlsHeight);

                    foreach (var fontSize in loadedTheme.FontSizes) {
                        newResources.Add(fontSize.Key, fontSize.Value);
                    }

                    // Each call adds another merged dictionary. WPF searches merged dictionaries
                    // from last to first, so the newest theme's keys take precedence.
                    resources.MergedDictionaries.Add(newResources);

                    CurrentTheme = theme;
                    ThemeChangedEvent?.Invoke(null, EventArgs.Empty);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the same resources as the name-based overload, but from the given object. It
        /// reads no files and does not call EnsureFocusRingColor, so call that first if the theme
        /// may lack the entry.
        /// </summary>
        public static bool ApplyTheme(Theme theme) {
            ResourceDictionary resources = Application.Current.Resources;

            ResourceDictionary newResources = new ResourceDictionary();

            foreach (var color in theme.Colors) {
                var c = ColorConverter.ConvertFromString(color.Value);

                newResources.Add(color.Key, c);

                newResources.Add(color.Key.Replace("Color", "Brush"), new SolidColorBrush((Color)c));
            }

            newResources.Add("controlsHeight", theme.ControlsHeight);

            foreach (var fontSize in theme.FontSizes) {
                newResources.Add(fontSize.Key, fontSize.Value);
            }

            resources.MergedDictionaries.Add(newResources);

            // The event is raised with a null sender only after the merge, so handlers already see
            // the new resources.
            CurrentTheme = theme.Name;
            ThemeChangedEvent?.Invoke(null, EventArgs.Empty);

            return true;
        }

        // Event which is triggered when ApplyTheme method is called
        public static event EventHandler ThemeChangedEvent;
    }
}
