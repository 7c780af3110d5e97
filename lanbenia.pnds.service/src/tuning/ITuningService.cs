using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.service.tuning.objects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.tuning
{
    /// <summary>
    /// Public interface for the tuning controller service.
    /// Implementations orchestrate device tuning tasks such as applying
    /// presets, performing measurements and persisting current -> ROM and snapshots.
    /// </summary>
    public interface ITuningService
    {
        /// <summary>
        /// Fetch tuning parameters setted on the device and write the values in the LocalValue of the drive parameters.
        /// </summary>
        /// <param name="moduleEntry"><see cref="TuningModuleEntry"/></param>
        /// <returns></returns>
        public Task<bool> FetchFromDevice(TuningModuleEntry moduleEntry, tree.PnDSystem system);
        /// <summary>
        /// Send tunning parameter values to the device.
        /// </summary>
        /// <param name="moduleEntry"><see cref="TuningModuleEntry"/></param>
        /// <returns></returns>
        public Task<bool> SendToDevice(TuningModuleEntry moduleEntry, tree.PnDSystem system);
        /// <summary>
        /// Store the current edited value in ROM/NVM on the device.
        /// </summary>
        /// <param name="system"><see cref="tree.PnDSystem"/></param>
        void StoreOnDevice(tree.PnDSystem system);
        /// <summary>
        /// Try to read all entries of the Tuning Module and remember the setted Values for all Tuning parameters 
        /// </summary>
        /// <param name="moduleEntry"><see cref="TuningModuleEntry"/></param>
        /// <returns></returns>
        public List<TuningParameter> Remember(TuningModuleEntry moduleEntry);
        /// <summary>
        /// Try to write all entries of the Tuning Module that are present in a List of TuningParameters
        /// </summary>
        /// <param name="moduleEntry"><see cref="TuningModuleEntry"/></param>
        /// <param name="snapshot"> List of entries that should be restored</param>
        /// <returns></returns>
        public byte Restore(TuningModuleEntry moduleEntry, List<TuningParameter> snapshot);

        /// <summary>
        /// Export all tuning parameters from a module entry into the PPM format string.
        /// </summary>
        /// <param name="moduleEntry"><see cref="TuningModuleEntry"/></param>
        /// <returns></returns>
        public string ExportTuningParameters(TuningModuleEntry moduleEntry);
        /// <summary>
        /// Import tuning parameters from a PPM format string and apply them to the given module entry.
        /// </summary>
        /// <param name="moduleEntry"><see cref="TuningModuleEntry"/></param>
        /// <param name="fileContent"> Content of the ppm file</param>
        /// <returns></returns>
        public int ImportTuningParameters(TuningModuleEntry moduleEntry, string fileContent);
        /// <summary>
        /// Get available preset names from the preset manager.
        /// </summary>
        public IReadOnlyList<KeyValuePair<string,string>> GetPresetNames();
        /// <summary>
        /// Apply a selected preset including set the module parameters in the entry.
        /// </summary>
        bool ApplyPreset(TuningModuleEntry moduleEntry, KeyValuePair<string,string> presetKeyValue);
    }
}
