/*
 * Groups the errors of one conflict under a single list entry; because it is itself a
 * ConflictingItemViewModel, it can sit in the ConflictsViewModel Errors list beside plain items.
 * The constructor builds one child item per error. Removing children shrinks the group until one
 * is left, and then the whole group takes itself out of the shared list.
 */
using System.Collections.ObjectModel;
using System.Linq;

using lanbenia.pnds.service.comm.objects;

using lanbenia.wpfbase.ioc;

using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds.viewmodel.application.shared
{
    public class ConflictViewModel : ConflictingItemViewModel
    {
        private ObservableCollection<ConflictingItemViewModel> conflictingItems= [];
        public ConflictViewModel(PnDConflict conflict)
        {
            conflict.Errors.ForEach(c =>
            {
                ConflictingItems.Add(new ConflictingItemViewModel(c));
            });
        }

        public ObservableCollection<ConflictingItemViewModel> ConflictingItems
        {
            get => conflictingItems; 
            set 
            {  
                conflictingItems = value;
                OnPropertyChanged(nameof(ConflictingItems));
            }
        }

        public void RemoveItem(ConflictingItemViewModel item)
        {
            ConflictingItems.Remove(item);
            // Example: three children, remove one and two remain with nothing else done; remove
            // another and the last one is cleared and this group leaves the ConflictsViewModel
            // list.
            if (ConflictingItems.Count == 1)
            {
                ConflictingItems.Clear();
                ConflictsViewModel? ConflictsViewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<ConflictsViewModel>();
                ConflictsViewModel.Errors.Remove(this);
            }
        }

        public void RemoveAllItems()
        {
            // RemoveItem changes ConflictingItems, so the loop walks a copied list; enumerating
            // the live collection while removing would throw.
            var allItems = ConflictingItems.ToList();
            allItems.ForEach((x) => RemoveItem(x));
        }

    }
}
