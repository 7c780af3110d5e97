/*
 * Keeps application settings as a fixed tree of options built in code, with values read from and
 * written to a JSON file that maps each key to text. The constructor builds the menu before
 * loading, so only keys the menu knows are taken from the file and all others keep their defaults.
 * Reads go through the indexer, which parses the stored text by option type. Writes go through
 * UpdateSettings, which saves the whole file under a lock and then sends a typed change message
 * for each changed option through the weak-reference messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace lanbenia.pnds.service.settings
{
    /// <summary>
    /// The application settings: a menu of options with defaults, their values kept in the
    /// settings file (JSON, key to value). A changed value is saved and sent as a
    /// <see cref="SettingsOptionChangedMessage{T}"/> of its type.
    /// </summary>
    public class SettingsService
    {
        private readonly string _filePath;
        /// <summary>
        /// Guards option values and the file write in UpdateSettings; the indexer getter reads
        /// without it.
        /// </summary>
        private readonly object _lock = new();

        public SettingsService()
            : this(AppConfig.Paths.SettingsFile)
        {
        }

        public SettingsService(string filePath)
        {
            _filePath = filePath;
            // The menu must exist before Load, because Load copies stored values only into options
            // it finds in the tree.
            RootMenu = CreateMenu();
            Load();
        }

        public SettingsMenu RootMenu { get; }

        public NanolibTimeoutsMappings NanolibTimeoutsMappings { get; } = new();

        /// <summary>
        /// Gets the value of an option as its type (bool, int, double or string), or sets and saves
        /// it. An unknown key throws ArgumentException.
        /// </summary>
        public object this[string key]
        {
            get
            {
                SettingsOption option = Find(key);
                // Text that does not parse yields the option's default object, e.g.
                // PollingInterval stored as "abc" returns the int 200.
                return Parse(option.Type, option.Value, option.Default);
            }
            set
            {
                UpdateSettings(new Dictionary<string, object> { { key, value } });
            }
        }

        /// <summary>
        /// Sets the given options, saves the file and sends a message for each value that changed.
        /// </summary>
        public void UpdateSettings(Dictionary<string, object> values)
        {
            // Changes are collected under the lock and sent after it is released, so message
            // recipients run outside it.
            List<(string Key, object Value)> changed = new();
            lock (_lock)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    // An unknown key throws here before Save; options set earlier in the same call
                    // keep their new text in memory but are not written.
                    SettingsOption option = Find(pair.Key);
                    // Values are compared as invariant-culture text, so 2.5 is "2.5" in every
                    // locale and a value equal to the stored one sends no message.
                    string text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture) ?? string.Empty;
                    if (option.Value != text)
                    {
                        option.Value = text;
                        // Reads the value back through the indexer, so the message carries the
                        // parsed value, or the default if the new text did not parse.
                        changed.Add((pair.Key, this[pair.Key]));
                    }
                }

                // The whole file is rewritten on each call, even when nothing changed.
                Save();
            }

            foreach ((string key, object value) in changed)
            {
                // The message's generic argument follows the parsed value's type, so a recipient
                // must register for the matching bool, int, double or string message to receive an
                // option; Text and Path options arrive as string.
                switch (value)
                {
                    case bool b:
                        WeakReferenceMessenger.Default.Send(new SettingsOptionChangedMessage<bool>(key, b));
                        break;
                    case int i:
                        WeakReferenceMessenger.Default.Send(new SettingsOptionChangedMessage<int>(key, i));
                        break;
                    case double d:
                        WeakReferenceMessenger.Default.Send(new SettingsOptionChangedMessage<double>(key, d));
                        break;
                    default:
                        WeakReferenceMessenger.Default.Send(new SettingsOptionChangedMessage<string>(key, value.ToString()));
                        break;
                }
            }
        }

        /// <summary>
        /// This menu's own options come first, then each child's options recursively, depth-first
        /// in declaration order.
        /// </summary>
        private IEnumerable<SettingsOption> AllOptions(SettingsMenu menu) =>
            menu.Options.Concat(menu.Children.SelectMany(AllOptions));

        /// <summary>
        /// The first match wins, so an option declared later with the same key would never be
        /// found.
        /// </summary>
        private SettingsOption Find(string key) =>
            AllOptions(RootMenu).FirstOrDefault(o => o.Key == key)
            ?? throw new ArgumentException($"Unknown settings option {key}", nameof(key));

        private static object Parse(SettingsOptionType type, string text, object fallback)
        {
            switch (type)
            {
                case SettingsOptionType.Checkbox:
                    // bool.TryParse ignores case, so it reads the "True" and "False" text that
                    // Convert.ToString writes for booleans.
                    return bool.TryParse(text, out bool b) ? b : fallback;
                case SettingsOptionType.Int:
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : fallback;
                case SettingsOptionType.Double:
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : fallback;
                default:
                    // Text, Path and any other type return the stored text unparsed.
                    return text;
            }
        }

        private void Load()
        {
            // With no file, every option keeps the default set in CreateMenu.
            if (!File.Exists(_filePath))
            {
                return;
            }

            try
            {
                var stored = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_filePath));
                foreach (SettingsOption option in AllOptions(RootMenu))
                {
                    // Keys in the file that match no option are ignored, and a JSON null document
                    // leaves all defaults in place.
                    if (stored != null && stored.TryGetValue(option.Key, out string value))
                    {
                        option.Value = value;
                    }
                }
            }
            catch (Exception ex) when (ex is JsonException or IOException)
            {
                // Both kinds of error arise while reading or deserializing, before any value is
                // copied, so the defaults stay complete.
                Serilog.Log.Warning(ex, "Settings file {0} not read, defaults used", _filePath);
            }
        }

        private void Save()
        {
            try
            {
                // The folder is created first so that saving also works before the settings folder
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
                File.WriteAllText(_filePath, JsonSerializer.Serialize(AllOptions(RootMenu).ToDictionary(o => o.Key, o => o.Value)));
            }
            catch (IOException ex)
            {
                Serilog.Log.Warning(ex, "Settings file {0} not written", _filePath);
            }
        }

        /// <summary>
        /// Value starts as the default's invariant text, e.g. true becomes "True" and 200 becomes
        /// "200", so a fresh option parses back to its default.
        /// </summary>
        private static SettingsOption Option(string key, string name, SettingsOptionType type, object defaultValue) =>
            new()
            {
                Key = key,
                Name = name,
                Type = type,
                Default = defaultValue,
                Value = Convert.ToString(defaultValue, CultureInfo.InvariantCulture) ?? string.Empty,
            };

        private static SettingsMenu CreateMenu()
        {
            // Path defaults derive from the user's Documents folder; the NanoJ workspace defaults
            // to its NanoJ subfolder.
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return new SettingsMenu
            {
                Name = "Settings",
                Options =
                {
                    Option(SettingsOptionKeys.Theme, "Theme", SettingsOptionType.Text, string.Empty),
                    Option(SettingsOptionKeys.DocumentPath, "Document folder", SettingsOptionType.Path, documents),
                    Option(SettingsOptionKeys.ShowOutdatedFirmwareMessage, "Show outdated firmware message", SettingsOptionType.Checkbox, true),
                    Option(SettingsOptionKeys.WorkDeskOdPrefix, "Show object dictionary prefix", SettingsOptionType.Checkbox, false),
                },
                Children =
                {
                    new SettingsMenu
                    {
                        // Options of child menus are found by key like root options, because
                        // lookups walk the whole tree.
                        Name = "NanoJ",
                        Options =
                        {
                            Option(SettingsOptionKeys.NanoJWorkspace, "Workspace", SettingsOptionType.Path, Path.Combine(documents, "NanoJ")),
                            Option(SettingsOptionKeys.NanoJCommandExecutionDelay, "Command execution delay (ms)", SettingsOptionType.Int, 0),
                            Option(SettingsOptionKeys.NanoJExtendedWorkspaceFolderStructure, "Extended workspace folder structure", SettingsOptionType.Checkbox, false),
                        },
                    },
                    new SettingsMenu
                    {
                        Name = "Communication",
                        IsAdmin = true,
                        Options =
                        {
                            Option(SettingsOptionKeys.PollingInterval, "Polling interval (ms)", SettingsOptionType.Int, 200),
                        },
                    },
                },
            };
        }
    }
}
