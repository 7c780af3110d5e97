using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.viewmodel.modules;
using System.Collections.Generic;
using System.ComponentModel;

namespace lanbenia.pnds.viewmodel.application.shared
{
    /// <summary>
    /// ViewModel for reporting errors and warnings in the application.
    /// </summary>
    public class ErrorWarningReporterViewModel : BaseErrorWarningReporterViewModel
    {
        private readonly IErrorWarningReporter errorWarningReporter;

        /// <summary>
        /// Initializes the ErrorWarningReporterViewModel.
        /// </summary>
        /// <param name="reporter">The error and warning reporter.</param>
        public ErrorWarningReporterViewModel(IErrorWarningReporter reporter)
        {
            errorWarningReporter = reporter;
            // The reporter keeps a reference to this view model until Detach removes the handler.
            // A null reporter throws here.
            errorWarningReporter.PropertyChanged += ErrorWarningReporterPropertyChanged;
        }

        public override void Detach()
        {
            errorWarningReporter.PropertyChanged -= ErrorWarningReporterPropertyChanged;
            base.Detach();
        }

        /// <summary>
        /// Gets a value indicating whether the reporter has errors.
        /// </summary>
        public override bool HasErrors => errorWarningReporter.HasErrors;

        /// <summary>
        /// Gets a value indicating whether the reporter has warnings.
        /// </summary>
        public override bool HasWarnings => errorWarningReporter.HasWarnings;

        /// <inheritdoc/>
        protected override IEnumerable<PnDErrorType> GetProjectTreeErrors()
        {
            return errorWarningReporter.CollectTreeErrors();
        }

        /// <inheritdoc/>
        protected override IEnumerable<PnDWarningType> GetProjectTreeWarnings()
        {
            return errorWarningReporter.CollectTreeWarnings();
        }

        private void ErrorWarningReporterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The reporter's property names are compared against this class's own HasErrors and
            // HasWarnings names, so both must stay spelled the same. Any other property change is
            // ignored.
            if (e.PropertyName == nameof(HasErrors))
            {
                OnPropertyChanged(nameof(HasErrors));
                // The tooltip is raised along with the flag so that a bound tooltip reads its text
                // again.
                OnPropertyChanged(nameof(ErrorToolTipMessage));
            }
            else if (e.PropertyName == nameof(HasWarnings))
            {
                OnPropertyChanged(nameof(HasWarnings));
                OnPropertyChanged(nameof(WarningToolTipMessage));
            }
        }
    }
}
