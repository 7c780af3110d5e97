/*
 * Collects errors delivered as ErrorMessage through the messenger into the bindable Errors list.
 * Setting IsActive registers this recipient. Conflicts become grouped ConflictViewModel entries
 * and other errors become single items. Every change to the list runs on the WPF dispatcher.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using lanbenia.pnds.service.comm.objects;
using lanbenia.pnds.viewmodel.messages;

namespace lanbenia.pnds.viewmodel.application.shared
{
    public class ConflictsViewModel : ObservableRecipient, IRecipient<ErrorMessage>
    {
        public ObservableCollection<ConflictingItemViewModel> Errors { get; set; } = [];
        public ConflictsViewModel()
        {
            IsActive = true;
        }

        /// <summary>
        /// This value is computed, so it is raised by hand after each change to Errors.
        /// </summary>
        public bool ErrorsAvailable => Errors != null && Errors.Count > 0;


        private void AddErrors(List<PnDError> errors)
        {
            // The additions are queued with BeginInvoke, while ClearErrors waits with Invoke. A
            // message that both clears and adds therefore finishes clearing before the additions
            // are queued, leaving only the new errors.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // Each PnDConflict becomes a group of its own errors; any other PnDError becomes
                // one item.
                errors.ForEach(e =>
                   Errors.Add(e is PnDConflict ? new ConflictViewModel(e as PnDConflict) : new ConflictingItemViewModel(e)));
                
                OnPropertyChanged(nameof(Errors));
                OnPropertyChanged(nameof(ErrorsAvailable));
            }
            );
        }

        private void ClearErrors()
        {
            Application.Current.Dispatcher.Invoke(() =>
           {
               Errors.Clear();
               OnPropertyChanged(nameof(Errors));
               OnPropertyChanged(nameof(ErrorsAvailable));
           });
        }

        public void Receive(ErrorMessage message)
        {
            // Clearing runs first, so a message with Clear set and a list of errors replaces the
            // old contents.
            if (message.Clear)
            {
                ClearErrors();
            }
            if (message.Errors != null)
            {
                AddErrors(message.Errors);
            }
        }

    }
}
