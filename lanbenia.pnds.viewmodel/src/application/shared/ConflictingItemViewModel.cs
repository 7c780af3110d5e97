/*
 * Shows one error as a list entry whose text is the error's Description. A click either selects
 * the error's module entry in the current project or shows the data entry's name in an info
 * dialog. A context-menu command takes a ConflictViewModel parameter and empties that group.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using System.Windows;

using lanbenia.pnds.service.comm.objects;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree.dataentries;

using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

using Microsoft.Extensions.DependencyInjection;


namespace lanbenia.pnds.viewmodel.application.shared
{
    public class ConflictingItemViewModel : ObservableRecipient
    {
        private string? itemDescription;
        /// <summary>
        /// This initializer runs for every instance, ConflictViewModel groups included, so
        /// IDialogMessage must be registered in the container before any item is built;
        /// GetRequiredService throws otherwise.
        /// </summary>
        private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

        private readonly PnDError? error;

        /// <summary>
        /// Items built here carry no error, so Error is null and a click does nothing.
        /// </summary>
        public ConflictingItemViewModel()
        {
            IsActive = true;
        }

        public ConflictingItemViewModel(PnDError error)
        {
            this.error = error;

            ItemDescription = error.Description;
            IsActive = true;
        }

        /// <summary>
        /// A new RelayCommand is created on every read of this property.
        /// </summary>
        public RelayCommand<object?> ClearErrorListCommandMenu => new(OnClearErrorListCommandMenu);

        public string? ItemDescription
        {
            get => itemDescription;
            set
            {
                itemDescription = value;
                OnPropertyChanged(nameof(ItemDescription));
            }
        }

        public PnDError? Error => error;

        public ConflictViewModel? Owner { get; set; }

        public RelayCommand OnMouseClick => new(MouseClick);

        /// <summary>
        /// A module entry takes precedence: when present, the item is selected by its ID and no
        /// dialog appears; only otherwise is the data entry's name shown.
        /// </summary>
        private void MouseClick()
        {
            if (error?.ModuleEntry != null)
            {
                IProjectService? projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
                projectService.Project.ChangeSelectedItem(error.ModuleEntry.ID);
            }
            else if (error != null)
            {
                _dialogMessageService.ShowInfo(error.DataEntry.Name,"Item name");
            }
        }
        
        private void OnClearErrorListCommandMenu(object? parameter)
        {
            // Any parameter that is not a ConflictViewModel is ignored.
            if (parameter is ConflictViewModel errorListViewModel)
                errorListViewModel.RemoveAllItems();
        }
        public override string ToString()
        {
            return ItemDescription;
        }
    }
}
