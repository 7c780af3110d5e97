namespace lanbenia.pnds.service.drivers;

/// <summary>
/// Decision state of <see cref="NpcapEvaluator"/>. Drives whether the
/// runtime-install banner is shown in the UI (<see cref="NotInstalled"/>) or
/// the bundled installer is bootstrapped automatically at startup
/// (<see cref="AdminOnlyNotElevated"/>). All other states are passive — no
/// banner, no auto-install.
/// </summary>
public enum NpcapState
{
    /// <summary>
    /// The device setup needs no capture driver, so there is no banner and no install.
    /// </summary>
    NotRequired,
    /// <summary>Driver is functional from this process; nothing to do.</summary>
    Ready,
    /// <summary>No winpcap.dll visible from this process and no system-wide marker; banner with "install now" prompts a per-user run.</summary>
    NotInstalled,
    /// <summary>Process is not elevated and only_admin_installation is enabled; auto-install was attempted at startup. Banner with the persistent-risk warning is shown so the user can target a different PC if they choose.</summary>
    AdminOnlyNotElevated,
    /// <summary>System-wide install marker exists but the live NPF service is not loaded; the user has already run the installer and just needs to reboot.</summary>
    RestartRequired,
    /// <summary>System-wide install marker exists but the WinPcapMode registry value is missing.  This is the state CREATENPFSERVICE creates: the NPF kernel driver is running, but Npcap.dll refuses to load because it cannot see the "API-compatible Mode" registry flag.  The user must reinstall Npcap and tick "Support WinPcap API-compatible Mode". Surfaced in the driver-setup UI even though it is technically a successful install, because the bundled installer does not produce this flag and Npcap's verify-only reinstall path does not restore it.</summary>
    WinPcapModeMissing,
}
