/*
 * Serves as the base for view models that report project tree errors and warnings. Subclasses
 * supply the two flags and the two lists, and the tooltip properties turn up to ten descriptions
 * each into text separated by line breaks. Each list is enumerated anew on every read of a tooltip
 * property.
 */
using lanbenia.pnds.model.enums;
using lanbenia.wpfbase.ioc;
using System.Collections.Generic;
using System.Text;

namespace lanbenia.pnds.viewmodel.modules;
public abstract class BaseErrorWarningReporterViewModel : BaseDetachableViewModel {
    /// <summary>
    /// Caps the tooltip lines, because the loop counts down from this value: with 12 errors, only
    /// the first 10 descriptions appear.
    /// </summary>
    protected const int MaxErrorMessages = 10;
    protected const int MaxWarningMessages = 10;

    public abstract bool HasErrors { get; }

    public abstract bool HasWarnings { get; }

    protected abstract IEnumerable<PnDErrorType> GetProjectTreeErrors();

    protected abstract IEnumerable<PnDWarningType> GetProjectTreeWarnings();

    public virtual string ErrorToolTipMessage {
        get {
            var messageContainer = new StringBuilder();
            var errors = GetProjectTreeErrors();
            var count = MaxErrorMessages;
            // Each description is held back one round and is written with a line break only once a
            // later one arrives, so the text has no trailing newline. Errors A, B and C give three
            // lines, and no errors give an empty string.
            string previousError = null;

            foreach (var error in errors) {
                if (previousError != null) {
                    messageContainer.AppendLine(previousError);
                }

                previousError = error.GetDescription();

                count--;
                if (count == 0) {
                    break;
                }
            }

            if (previousError != null) {
                messageContainer.Append(previousError);
            }

            return messageContainer.ToString();
        }
    }

    public virtual string WarningToolTipMessage {
        get {
            var messageContainer = new StringBuilder();
            var warnings = GetProjectTreeWarnings();
            var count = MaxWarningMessages;
            string previousWarning = null;

            foreach (var warning in warnings) {
                if (previousWarning != null) {
                    messageContainer.AppendLine(previousWarning);
                }

                previousWarning = warning.GetDescription();

                count--;
                if (count == 0) {
                    break;
                }
            }

            if (previousWarning != null) {
                messageContainer.Append(previousWarning);
            }

            return messageContainer.ToString();
        }
    }

}
