using System.ComponentModel;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Reports its own errors and warnings and those of its tree, and raises a change of HasErrors
    /// or HasWarnings.
    /// </summary>
    public interface IErrorWarningReporter : IErrorReporter, IWarningReporter, INotifyPropertyChanged
    {
    }
}
