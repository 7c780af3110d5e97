/*
 * Holds one text result, starting empty, and raises a change notification each time it is
 * assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.module
{
    public class ScriptViewModel : ObservableObject
    {
        public ScriptViewModel() 
        {

        }

        private string result = string.Empty;
        public string Result
        {
            get { return result; }
            set
            {
                result = value;
                // Fires even when the assigned value equals the current one.
                OnPropertyChanged(nameof(Result));
            }
        }

    }
}
