/*
 * Moves the tuning values of a module's selected parameter set between the device, PPM text,
 * in-memory snapshots and the embedded presets. Each operation goes through Parameters, which
 * yields nothing when the entry or its selected set is null, so the operations then change
 * nothing. Device reads and writes run on the thread pool through OnDevice, which catches and logs
 * exceptions. Parameters are always matched by Index and SubIndex, and the presets are read and
 * deserialized again from the embedded JSON on every call.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.service.tuning.objects;
using lanbenia.techbase.reflection;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.tuning
{
    /// <summary>
    /// Reads and writes the tuning parameters of the selected parameter set of a <see cref="TuningModuleEntry"/>
    /// through the system's device; the presets are the parameter sets of the embedded tuning control settings.
    /// The PPM format holds one line <c>IIII:SS=value</c> a parameter (index and subindex in hex, value in decimal).
    /// </summary>
    public class TuningService : ITuningService
    {
        private const string SettingsResourceName = "lanbenia.pnds.service.tuning.resources.tuning_control_settings.json";

        public Task<bool> FetchFromDevice(TuningModuleEntry moduleEntry, PnDSystem system) =>
            Task.Run(() => OnDevice(moduleEntry, system, (device, parameter) =>
            {
                // A read always reports success, so only an exception makes the fetch fail.
                parameter.Value = (uint)device.ReadObject(parameter.Index, parameter.SubIndex);
                return true;
            }));

        /// <summary>
        /// Each parameter's success is the boolean that WriteObject returns.
        /// </summary>
        public Task<bool> SendToDevice(TuningModuleEntry moduleEntry, PnDSystem system) =>
            Task.Run(() => OnDevice(moduleEntry, system,
                (device, parameter) => device.WriteObject(parameter.Index, parameter.SubIndex, parameter.Value)));

        /// <summary>
        /// Does nothing when the system or its device is null; there is no catch here, unlike
        /// OnDevice.
        /// </summary>
        public void StoreOnDevice(PnDSystem system)
        {
            // Store 1: All parameters
            system?.SystemDevice?.StoreParametersByCategory(1);
        }

        /// <summary>
        /// Copies only the address, short name and value into new objects, so later edits to the
        /// live parameters leave the snapshot unchanged.
        /// </summary>
        public List<TuningParameter> Remember(TuningModuleEntry moduleEntry) =>
            Parameters(moduleEntry).Select(p => new TuningParameter { Index = p.Index, SubIndex = p.SubIndex, ShortName = p.ShortName, Value = p.Value }).ToList();

        public byte Restore(TuningModuleEntry moduleEntry, List<TuningParameter> snapshot)
        {
            byte restored = 0;
            foreach (var parameter in Parameters(moduleEntry))
            {
                // The first snapshot entry with the same address wins; parameters not in the
                // snapshot keep their values, and a null snapshot restores nothing and returns 0.
                var remembered = snapshot?.FirstOrDefault(s => s.Index == parameter.Index && s.SubIndex == parameter.SubIndex);
                if (remembered != null)
                {
                    parameter.Value = remembered.Value;
                    restored++;
                }
            }

            return restored;
        }

        public string ExportTuningParameters(TuningModuleEntry moduleEntry)
        {
            var builder = new StringBuilder();
            foreach (var parameter in Parameters(moduleEntry))
            {
                // For example, index 0x3210, subindex 1 and value 500 give the line "3210:01=500".
                builder.AppendLine($"{parameter.Index:X4}:{parameter.SubIndex:X2}={parameter.Value}");
            }

            return builder.ToString();
        }

        public int ImportTuningParameters(TuningModuleEntry moduleEntry, string fileContent)
        {
            var parameters = Parameters(moduleEntry).ToList();
            var imported = 0;
            // Trim removes the '\r' of CRLF line ends; lines that do not split into exactly three
            // parsable parts, such as empty lines, are skipped.
            foreach (var line in (fileContent ?? string.Empty).Split('\n'))
            {
                var parts = line.Trim().Split(':', '=');
                if (parts.Length != 3
                    || !ushort.TryParse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var index)
                    || !byte.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var subIndex)
                    || !uint.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                {
                    continue;
                }

                // A line updates every parameter with that address, in any group, and each update
                // is counted.
                foreach (var parameter in parameters.Where(p => p.Index == index && p.SubIndex == subIndex))
                {
                    parameter.Value = value;
                    imported++;
                }
            }

            return imported;
        }

        /// <summary>
        /// The key and the display value are both the set's name.
        /// </summary>
        public IReadOnlyList<KeyValuePair<string, string>> GetPresetNames() =>
            Presets().Select(set => new KeyValuePair<string, string>(set.Name, set.Name)).ToList();

        public bool ApplyPreset(TuningModuleEntry moduleEntry, KeyValuePair<string, string> presetKeyValue)
        {
            // Preset parameters with no match are ignored, and parameters missing from the preset
            // keep their values.
            var preset = Presets().FirstOrDefault(set => set.Name == presetKeyValue.Key);
            var parameters = Parameters(moduleEntry).ToList();
            if (preset == null || parameters.Count == 0)
            {
                return false;
            }

            foreach (var presetParameter in preset.ParameterGroups.SelectMany(g => g.TuningParameters))
            {
                foreach (var parameter in parameters.Where(p => p.Index == presetParameter.Index && p.SubIndex == presetParameter.SubIndex))
                {
                    parameter.Value = presetParameter.Value;
                }
            }

            return true;
        }

        /// <summary>
        /// The parameters of the module's selected parameter set, group by group.
        /// </summary>
        private static IEnumerable<TuningParameter> Parameters(TuningModuleEntry moduleEntry) =>
            moduleEntry?.SelectedTuningParameterSet?.ParameterGroups.SelectMany(g => g.TuningParameters) ?? Enumerable.Empty<TuningParameter>();

        private static List<TuningSet> Presets()
        {
            var json = ResourceHandler.ReadEmbeddedResource(SettingsResourceName, typeof(TuningService).Assembly);
            // A missing resource, or JSON without parameter sets, gives an empty preset list.
            return json == null ? new List<TuningSet>() : JsonConvert.DeserializeObject<TuningSettings>(json)?.ParameterSets ?? new List<TuningSet>();
        }

        /// <summary>
        /// Runs the action for every parameter of the selected set; false when the system has no device,
        /// an action fails or the device throws.
        /// </summary>
        private static bool OnDevice(TuningModuleEntry moduleEntry, PnDSystem system, Func<tree.interfaces.ISystemDevice, TuningParameter, bool> action)
        {
            var device = system?.SystemDevice;
            if (device == null)
            {
                return false;
            }

            try
            {
                var succeeded = true;
                foreach (var parameter in Parameters(moduleEntry))
                {
                    // &= does not stop early, so the remaining parameters are still transferred
                    // after one fails; an exception stops the loop, but the parameters before it
                    // have already been transferred.
                    succeeded &= action(device, parameter);
                }

                return succeeded;
            }
            catch (Exception ex)
            {
                // The exception is only logged, and the caller gets false.
                Log.Error(ex, "Tuning parameters could not be transferred to or from the device.");
                return false;
            }
        }
    }
}
