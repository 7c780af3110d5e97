namespace lanbenia.pnds.view.application.shared;

// The properties dialog under the names the dialog services look a view model's window up by
// (XViewModel -> XDialog), for the view models that open it on themselves: the monitoring
// modules and controls and the oscilloscope settings.

public class ActualModulesDialog : PropertiesDialogView { }

public class Led1ActualValuesControlDialog : PropertiesDialogView { }

public class Led8ActualValuesControlDialog : PropertiesDialogView { }

public class TextActualValuesControlDialog : PropertiesDialogView { }

public class MonitorTextValuesControlDialog : PropertiesDialogView { }

public class OscilloscopeSettingsDialog : PropertiesDialogView { }
