/*
 * Holds process-wide launch settings in static properties that the host sets at startup, and
 * derives version and company strings from the executing assembly's metadata on each read.
 */
using System.Diagnostics;
using System.Reflection;

namespace lanbenia.pnds.core;

public static class AppConfig
{
    #region launch parameters
    
        public static StartupConfig? StartupConfig { get; set; }
        public static ApplicationPaths Paths { get; set; }
        
        public static bool IsAdminMode { get; set; }
        public static bool IsDevToolsRequested { get; set; }
        /// <summary>
        /// Returns false whatever IsDevToolsRequested holds.
        /// </summary>
        public static bool IsDevToolsAvailable => false;
    #endregion
    
    #region Version

        public static string Version3Digit
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version!;
                return $"{version.Major}.{version.Minor}.{version.Build}";
            }
        }

        public static string Version4Digit
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version!;
                return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            }
        }

        /// <summary>
        /// Reads file version info at the assembly's location rather than the assembly version, so
        /// it can differ from Version4Digit.
        /// </summary>
        public static string Version => FileVersionInfo
            .GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)
            .ProductVersion!;

        public static string CompanyName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)
            .CompanyName!;

        #endregion

    
    private static readonly Random Random = new();
    /// <summary>
    /// Next excludes its upper bound, so each read gives a new value from 1000 to 9998.
    /// </summary>
    public static int Global4DigitRandom => Random.Next(1000, 9999); // 4-digit random number
}
