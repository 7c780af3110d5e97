using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace lanbenia.techbase.translation
{
    public class TranslationSource : INotifyPropertyChanged
    {
        /// <summary>
        /// The default instance has no resource managers, so every lookup returns "#" + key until
        /// Instance is replaced.
        /// </summary>
        public static TranslationSource Instance { get; set; } = new TranslationSource(null);

        private readonly List<ResourceManager> _resManager;

        /// <summary>
        /// Captured from the thread that constructs the instance.
        /// </summary>
        private CultureInfo _currentCulture = Thread.CurrentThread.CurrentUICulture;

        private readonly CultureInfo _defaultCulture = new CultureInfo("en-US");

        public TranslationSource(List<ResourceManager> resourcemanagers)
        {
            _resManager = resourcemanagers;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void UpdateCulture()
        {
            // Compared by reference, so only a different CultureInfo object triggers a refresh.
            if (!ReferenceEquals(_currentCulture, Thread.CurrentThread.CurrentUICulture))
            {
                _currentCulture = Thread.CurrentThread.CurrentUICulture;
                // An empty property name signals that all properties changed, so bindings on the
                // indexer re-read.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        public string ParseSettingsString(string str)
        {
            if(string.IsNullOrEmpty(str))
                return string.Empty;

            // "#Title" is looked up as key "Title"; text without '#' is returned unchanged.
            if(str.StartsWith('#'))
               return this[str.Substring(1)];

            return str;
        }

        public string this[string key]
        {
            get
            {
                //if _resMgr is not initialized we return the key and the #-tag indicates that something wrong is going on
                if(_resManager == null || _resManager.Count == 0)
                    return "#" + key;

                // Managers are tried in list order, and each falls back to en-US before the next
                // is tried. An en-US hit in an earlier manager wins over a current-culture hit in
                // a later one.
                foreach (ResourceManager resMgr in _resManager)
                {
                    // try to get a translated string from the current language
                    string result = resMgr.GetString(key, _currentCulture);

                    // if none is found we try the default language
                    if (string.IsNullOrEmpty(result))
                        result = resMgr.GetString(key, _defaultCulture);

                    // if we found a translation we return
                    if(!string.IsNullOrEmpty(result))
                        return result;
                }

                // if we didn't find a matching resource file or key we return the key, marked with the #
                return "#" + key;
            }
        }
    }
}
