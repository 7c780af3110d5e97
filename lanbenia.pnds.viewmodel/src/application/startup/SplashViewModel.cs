using lanbenia.pnds.core;

namespace lanbenia.pnds.viewmodel.application.startup;

/// <summary>
/// The splash window shown while the program starts; the main window closes it once loaded.
/// </summary>
public class SplashViewModel
{
    public string Version => AppConfig.Version;
}
