/*
 * Parameterless delegate type for NanoJUserSettings events; handlers receive no arguments.
 */
namespace lanbenia.pnds.viewmodel.application.shared;

public delegate void NanoJUserSettingsEventHandler();
