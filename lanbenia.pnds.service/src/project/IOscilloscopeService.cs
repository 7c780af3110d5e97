/*
 * Manages oscilloscope settings entries. It exposes one active entry and a service state, and can
 * add, paste, copy, import, export, remove, toggle and clear entries. It also writes a list of
 * plot curves to a file and reports success. Starting and stopping are announced through events,
 * and property changes are raised through INotifyPropertyChanged.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;
using System.Collections.Generic;
using System.ComponentModel;

namespace lanbenia.pnds.service.project
{
    public delegate void OscilloscopeStoppingHandler();

    public delegate void OscilloscopeStoppedHandler();

    public interface IOscilloscopeService : INotifyPropertyChanged
    {
        event OscilloscopeStoppingHandler OscilloscopeStopping;

        event OscilloscopeStoppedHandler OscilloscopeStopped;

        /// <summary>
        /// OscilloscopeStarting reuses the stopping delegate type and OscilloscopeStarted reuses
        /// the stopped one, so one parameterless handler signature serves both directions.
        /// </summary>
        event OscilloscopeStoppingHandler OscilloscopeStarting;

        event OscilloscopeStoppedHandler OscilloscopeStarted;

        OscilloscopeServiceState OscilloscopeState { get; }

        OscilloscopeSettingsDataEntry ActiveOscilloscope { get; }

        byte OscilloscopeOverlap { get; }

        bool IsConnectionEstablished(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry);

        void ActivateOscilloscope(OscilloscopeSettingsDataEntry oscilloscope);

        void DeactivateOscilloscope();

        void AddOscilloscope();

        void PasteOscilloscope();

        bool ImportOscilloscope(string filePath);

        void CopyOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry);

        void ExportOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry, string filePath);

        bool ExportOscilloscopeData(List<IOscilloscopePlotData> oscilloscopeCurvesCollection, string filePath);

        bool RemoveOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry);

        void ToggleOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry);

        void ClearOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry);

        bool IsClipboardAvailable();
    }
}
