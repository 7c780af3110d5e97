/*
 * Backs a dialog that lists NanoJ cloud examples and imports one of them. The Loaded command
 * fetches the list from the service and preselects its first entry. ImportExample sends the
 * selection and the KeepExistingFiles choice to the service. On success it raises CloseRequested
 * with a true result. On failure the dialog stays open and a ModalDialogActive notification goes
 * out on the weak-reference messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.service.files.objects;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.interfaces;
using lanbenia.wpfbase.messages.galasoft;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanbenia.pnds.viewmodel.modules.nanoj.cloudexamples
{
    public partial class NanoJCloudExamplesDialogViewModel : ObservableRecipient, IDialogRequestClose, IDetachable
    {
        private readonly INanoJPrototypeService _nanoJService;

        [ObservableProperty]
        private string _windowCaption = "NanoJ Cloud Examples";

        [ObservableProperty]
        private bool _keepExistingFiles = false;

        [ObservableProperty]
        private bool _isKeepExistingFilesSelectable = true;

        [ObservableProperty]
        private List<NanoJExample> _examples = new List<NanoJExample>();

        [ObservableProperty]
        private NanoJExample _selectedExample;

        public NanoJCloudExamplesDialogViewModel(INanoJPrototypeService nanoJService)
        {
            _nanoJService = nanoJService;
        }

        [RelayCommand]
        private async Task Loaded()
        {
            await LoadExamples();
        }

        private async Task LoadExamples()
        {
            // The whole list is replaced. If it comes back empty, SelectedExample keeps its
            // previous value, which is null on first load.
            Examples = await _nanoJService.LoadCloudExamples();
            if (Examples.Count > 0)
            {
                SelectedExample = Examples[0];
            }
        }

        [RelayCommand]
        private async Task ImportExample()
        {
            // A false result does not close the dialog, so the user can pick another example or
            // change KeepExistingFiles and try again.
            if (await _nanoJService.ImportCloudExample(SelectedExample, KeepExistingFiles))
            {
                CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "ModalDialogActive"));
            }
        }

        public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

        /// <summary>
        /// Lets the owner stop this recipient when the dialog is torn down.
        /// </summary>
        public void Detach()
        {
            OnDeactivated();
        }
    }
}
