using System.Windows;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// What the dialog services use of a dialog window; a WPF <see cref="Window"/> has all of it.
    /// </summary>
    public interface IBaseDialog
    {
        object DataContext { get; set; }

        bool? DialogResult { get; set; }

        Window Owner { get; set; }

        void Close();
    }
}
