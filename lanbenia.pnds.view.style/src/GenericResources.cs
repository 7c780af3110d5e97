using System.Windows;
using System.Windows.Media;

namespace lanbenia.pnds.view.style {
    /// <summary>
    /// Class providing access to resources used in generic PNDS Themes.
    /// </summary>
    public static class GenericResources {
        /// <summary>
        /// Captured once, when the type is first touched. If that happens before an Application
        /// exists, this stays null for the life of the process and every getter below throws, so
        /// callers should check IsValid first.
        /// </summary>
        private static readonly ResourceDictionary genericResourceDictionary = Application.Current != null ? Application.Current.Resources : null;

        /// <summary>
        /// Is the application up and running
        /// </summary>
        public static bool IsValid => genericResourceDictionary != null;

        /// <summary>
        /// A Brush created from the Reference Theme's Background Color.
        /// </summary>
        /// <remarks>Reference Theme's Background Color: "#FFF1F2F3"</remarks>
        public static Brush ReferenceBackgroundBrush => (Brush)genericResourceDictionary["BackgroundBrush"];

        /// <summary>
        /// A Brush created from the Reference Theme's ShadeColor0.
        /// </summary>
        /// <remarks>Reference Theme's ShadeColor0: "#FFF1F2F3"</remarks>
        public static Brush ReferenceShadeBrush0 => (Brush)genericResourceDictionary["ShadeBrush0"];

        /// <summary>
        /// A Brush created from the Reference Theme's ShadeColor1.
        /// </summary>
        /// <remarks>Reference Theme's ShadeColor1: "#FFC9CCCF"</remarks>
        public static Brush ReferenceShadeBrush1 => (Brush)genericResourceDictionary["ShadeBrush1"];

        /// <summary>
        /// A Brush created from the Reference Theme's ShadeColor2.
        /// </summary>
        /// <remarks>Reference Theme's ShadeColor2: "#FFA4A9AE"</remarks>
        public static Brush ReferenceShadeBrush2 => (Brush)genericResourceDictionary["ShadeBrush2"];

        /// <summary>
        /// A Brush created from the Reference Theme's ShadeColor3.
        /// </summary>
        /// <remarks>Reference Theme's ShadeColor3: "#FF4A555F"</remarks>
        public static Brush ReferenceShadeBrush3 => (Brush)genericResourceDictionary["ShadeBrush3"];

        /// <summary>
        /// A Brush created from the Reference Theme's PrimaryColor.
        /// </summary>
        /// <remarks>Reference Theme's PrimaryColor: "#FF31383E"</remarks>
        public static Brush ReferencePrimaryBrush => (Brush)genericResourceDictionary["PrimaryBrush"];

        /// <summary>
        /// A Color created from the Reference Theme's BackgroundColor.
        /// </summary>
        /// <remarks>Reference Theme's BackgroundColor: "#FFF1F2F3"</remarks>
        public static Color ReferenceBackgroundColor => (Color)genericResourceDictionary["BackgroundColor"];

        /// <summary>
        /// A Color created from the Reference Theme's PrimaryColor.
        /// </summary>
        /// <remarks>Reference Theme's PrimaryColor: "#FF31383E"</remarks>
        public static Color ReferencePrimaryColor => (Color)genericResourceDictionary["PrimaryColor"];

        /// <summary>
        /// A Color created from the Reference Theme's HighlightColor.
        /// </summary>
        /// <remarks>Reference Theme's HighlightColor: "#FF87ACD8"</remarks>
        public static Color ReferenceHighlightColor => (Color)genericResourceDictionary["HighlightColor"];

        /// <summary>
        /// A Brush created from the Reference Theme's HighlightBrush.
        /// </summary>
        /// <remarks>Reference Theme's HighlightBrush: "#FF87ACD8"</remarks>
        public static Brush ReferenceHighlightBrush => (Brush)genericResourceDictionary["HighlightBrush"];

        /// <summary>
        /// A Brush created from the Reference Theme's WarningBrush.
        /// </summary>
        /// <remarks>Reference Theme's WarningColor: "#FFFFB23B"</remarks>
        public static Brush ReferenceWarningBrush => (Brush)genericResourceDictionary["WarningBrush"];

        /// <summary>
        /// A Brush created from the Reference Theme's ErrorBrush.
        /// </summary>
        /// <remarks>Reference Theme's ErrorColor: "#FFFF5630"</remarks>
        public static Brush ReferenceErrorBrush => (Brush)genericResourceDictionary["ErrorBrush"];

        /// <summary>
        /// A Brush created from the Reference Theme's SuccessBrush.
        /// </summary>
        /// <remarks>Reference Theme's SuccessColor: "#FF36B37E"</remarks>
        public static Brush ReferenceSuccessBrush => (Brush)genericResourceDictionary["SuccessBrush"];
    }
}
