/*
 * Backs a dialog that picks object dictionary entries and closes with a true result once a
 * non-empty selection comes back. Select, or a grid double-click notification, broadcasts a
 * request message whose callback stores the selection in DataEntry, and an empty or missing reply
 * leaves the dialog open. Cancel closes it with a false result. Detach deactivates the recipient,
 * which removes its message registration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.core;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.interfaces;
using lanbenia.wpfbase.messages.galasoft;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace lanbenia.pnds.viewmodel.modules.objectdictionary {
    public class SelectObjectDictionaryDataEntryViewModel : ObservableRecipient, IDialogRequestClose, IDetachable {
        private ObservableCollection<DataEntryBase> dataEntry;
        public string WindowCaption { get; set; } = Properties.Resources.SelectObjectDictionaryDataEntryViewModel_WindowCaption_Object_Dictionary_Entries;

        public SelectObjectDictionaryDataEntryViewModel() {
            IsActive = true;
            WeakReferenceMessenger.Default.Register<NotificationMessage>(this, (recipient, message) => {
                ODDataGridDoubleClickCommand(message);
            });

            if (AppConfig.IsAdminMode) {
                // Sets the static flag shared with the monitoring wizard, which clears it in admin
                // mode.
                ObjectDictionaryTreeViewModel.AllowPrivateObjects = true;
            }
        }

        public void Detach() => OnDeactivated();

        public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

        public ObservableCollection<DataEntryBase> DataEntry {
            get => dataEntry;
            set {
                // This is a reference comparison, so passing the same collection instance raises
                // no change notice even if its contents changed.
                if (dataEntry != value) {
                    dataEntry = value;
                    OnPropertyChanged(nameof(DataEntry));
                }
            }
        }

        public ICommand SelectCommand => new RelayCommand(OnSelectCommand);
        public ICommand CancelCommand => new ActionDlgCommand(p => CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(false)));
        /// <summary>
        /// Not bound by the view. OnSelectCommand executes it directly, and the lambda ignores its
        /// argument.
        /// </summary>
        private ICommand FinishCommand => new ActionDlgCommand(p => CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true)));

        public void GetSelectedObjectDictionEntry(ObservableCollection<DataEntryBase> messageFromRecipient) {
            DataEntry = messageFromRecipient;
        }

        private void OnSelectCommand() {
            // Send runs synchronously, so a recipient that invokes the callback sets DataEntry
            // before the check below.
            WeakReferenceMessenger.Default.Send(new NotificationMessageAction<ObservableCollection<DataEntryBase>>("GetSelectedObjectDictionEntry", GetSelectedObjectDictionEntry));

            if (DataEntry == null || DataEntry.Count == 0)
                return;

            FinishCommand.Execute(new DialogCloseRequestEventArgs(true));
        }

        private void ODDataGridDoubleClickCommand(NotificationMessage notificationMessage) {
            if (notificationMessage.Notification == "ODDataGridDoubleClickCommand") {
                OnSelectCommand();
            }
        }
    }
}
