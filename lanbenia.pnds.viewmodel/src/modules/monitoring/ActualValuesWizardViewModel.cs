/*
 * Runs a two-page dialog for adding a monitoring parameter, and Next on the last page closes it
 * with a true result. Leaving page 1 broadcasts a request message whose callback fills
 * DataEntryCollection, and the wizard stays on page 1 if no entries come back. A grid double-click
 * notification and a double-click on the controls list both act as Next. The display control is
 * picked through ChangeControlCommand, and its runtime type name is mapped to SelectedControlType.
 * Detach deactivates the recipient, which removes its message registration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.viewmodel.modules.objectdictionary;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.interfaces;
using lanbenia.wpfbase.messages.galasoft;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanbenia.pnds.viewmodel.modules.monitoring {
    public class ActualValuesWizardViewModel : ObservableRecipient, IDialogRequestClose, IDetachable {
        private ObservableCollection<DataEntryBase> dataEntryCollection = [];
        private string buttonNextButtonCaption = Properties.Resources.ParametersWizardViewModel_buttonNextButtonCaption_Next;
        /// <summary>
        /// Total page count: ActivePage runs from 1 to this value, and reaching it turns the Next
        /// caption into Finish.
        /// </summary>
        private readonly int pageNum = 2;
        private int activePage = 1;
        private Type selectedComplexControl;

        public ActualValuesWizardViewModel() {
            FinishCommand = new ActionDlgCommand(p => CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true)));
            IsActive = true;
            ChangeNextButtonText();
            // Every NotificationMessage sent on the default messenger reaches this handler, but
            // only the grid double-click notification text is acted on.
            WeakReferenceMessenger.Default.Register<NotificationMessage>(this, (recipient, message) => {
                ODDataGridDoubleClickCommand(message);
            });
           
            // AllowPrivateObjects is static and shared with the selection dialog, which sets it
            // true in admin mode, so the view model constructed last decides its value.
            if (AppConfig.IsAdminMode) {
                ObjectDictionaryTreeViewModel.AllowPrivateObjects = false;
            }
        }

        public void Detach() => OnDeactivated();

        public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

        public ObservableCollection<DataEntryBase> DataEntryCollection {
            get => dataEntryCollection;
            set {
                dataEntryCollection = value;
                OnPropertyChanged(nameof(DataEntryCollection));
            }
        }

        /// <summary>
        /// The first selected entry, or null when the collection is empty.
        /// </summary>
        public DataEntryBase DataEntry => DataEntryCollection.FirstOrDefault();

        public string ButtonNextCaption {
            get => buttonNextButtonCaption;
            set {
                if (value != buttonNextButtonCaption) {
                    buttonNextButtonCaption = value;
                    OnPropertyChanged(nameof(ButtonNextCaption));
                }
            }
        }
        public int ActivePage {
            get => activePage;
            set {
                if (value != activePage) {
                    activePage = value;
                    OnPropertyChanged(nameof(ActivePage));
                    // Raising a change for PrevCommand makes the view re-read it and get a fresh
                    // command, whose CanExecute then checks the new page.
                    OnPropertyChanged(nameof(PrevCommand));
                }
            }
        }
        /// <summary>
        /// True when no entry has value type OS. Because it is computed,
        /// GetSelectedObjectDictionEntry raises its change notice, and assigning
        /// DataEntryCollection directly does not.
        /// </summary>
        public bool IsVisibleControl => DataEntryCollection.ToList().Find(x => x.ValueType == ObjectEntryDataType.OS) == null;


        public Type SelectedComplexControl {
            get => selectedComplexControl;
            private set {
                selectedComplexControl = value;
                OnPropertyChanged(nameof(SelectedComplexControl));
            }
        }

        public ActualValuesControlTypeEnum SelectedControlType {
            get {
                // Maps by runtime type name, so SelectedComplexControl must be set before this is
                // read, and any unlisted type name gives Undefined.
                switch (SelectedComplexControl.Name) {
                    case "TextActualValues":
                        return ActualValuesControlTypeEnum.BaseTextControl;
                    case "Led1ActualValues":
                        return ActualValuesControlTypeEnum.SingleLedControl;
                    case "Led8ActualValues":
                        return ActualValuesControlTypeEnum.MultipleLedControl;
                    case "MonitorTextValuesControl":
                        return ActualValuesControlTypeEnum.MonitorTextValuesControl;
                    default:
                        return ActualValuesControlTypeEnum.Undefined;

                }

            }
        }

        /// <summary>
        /// Each getter builds a new command instance, so a binding sees a fresh CanExecute only
        /// when it re-reads the property.
        /// </summary>
        public ICommand NextCommand => new RelayCommand(OnNextCommand, CanExecuteOnNextCommand);
        public ICommand PrevCommand => new RelayCommand(OnPrevCommand, CanExecuteOnPrevCommand);
        public RelayCommand<object> ChangeControlCommand => new RelayCommand<object>(OnChangeControlCommand);
        public ICommand ControlsListDoubleClickCommand => new RelayCommand(OnControlsListDoubleClickCommand);
        public ICommand FinishCommand { get; }

        public string WindowCaption => Properties.Resources.ActualValuesWizardViewModel_WindowCaption_Add_Monitoring_Parameter;

        public void GetSelectedObjectDictionEntry(ObservableCollection<DataEntryBase> selectedDataEntry) {
            DataEntryCollection = selectedDataEntry;
            OnPropertyChanged(nameof(IsVisibleControl));
        }

        private void ODDataGridDoubleClickCommand(NotificationMessage notificationMessage) {
            if (notificationMessage.Notification == "ODDataGridDoubleClickCommand") {
                OnNextCommand();
            }
        }

        private void OnPrevCommand() {
            ActivePage -= 1;
            ChangeNextButtonText();
        }

        private bool CanExecuteOnPrevCommand() {
            return activePage > 1;
        }

        private void OnNextCommand() {
            if (ActivePage < pageNum) {
                if (ActivePage == 1) {
                    // Send runs synchronously, so a recipient that invokes the callback fills
                    // DataEntryCollection before the check below. With no reply, the previous
                    // collection stays.
                    WeakReferenceMessenger.Default.Send(new NotificationMessageAction<ObservableCollection<DataEntryBase>>("GetSelectedObjectDictionEntry", GetSelectedObjectDictionEntry));
                    // An empty or missing selection keeps the wizard on page 1.
                    if (DataEntryCollection == null || DataEntryCollection.Count == 0)
                        return;
                }
                ActivePage += 1;
                ChangeNextButtonText();
            }
            else {
                OnFinishWizzard();
            }
        }

        private void OnFinishWizzard() {
            // Resetting to page 1 lets the same instance start over if the dialog is shown again.
            ActivePage = 1;
            FinishCommand.Execute(new DialogCloseRequestEventArgs(true));
        }

        private bool CanExecuteOnNextCommand() {

            // True on pages 1 and 2 (with pageNum 2 the test is activePage < 3), so Next stays
            // enabled on the last page, where it finishes. Refreshing the caption here keeps it in
            // step whenever the view re-queries CanExecute.
            var result = (activePage < pageNum + 1);
            ChangeNextButtonText();
            return result;
        }

        private void ChangeNextButtonText() {
            ButtonNextCaption = ActivePage == pageNum ? Properties.Resources.ActualValuesWizardViewModel_ChangeNextButtonText_Finish : Properties.Resources.ParametersWizardViewModel_buttonNextButtonCaption_Next;
        }

        private void OnChangeControlCommand(object selectedControl) {
            if (selectedControl != null) {
                // Expects a ContentControl whose content is a Panel with at least two children,
                // and the second child's type becomes the selection. For example, a
                // Led1ActualValues child later yields SingleLedControl.
                var elements = ((Panel)((ContentControl)selectedControl).Content).Children;

                if (elements != null && elements[1] != null)
                    SelectedComplexControl = elements[1].GetType();
            }
        }

        private void OnControlsListDoubleClickCommand() {
            OnNextCommand();
        }
    }
}
