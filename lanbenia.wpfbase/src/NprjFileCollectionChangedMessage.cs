using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.pnds.model.files;
using System.Collections.ObjectModel;

namespace lanbenia.wpfbase.messages
{
    /// <summary>
    /// Use one of derived message types to distinguish between types of collections
    /// </summary>
    public class NprjFileCollectionChangedMessage : ValueChangedMessage<ObservableCollection<NprjFile>>
    {
        /// <summary>
        /// The collection instance itself is passed as the value, so receivers see later changes to
        /// it.
        /// </summary>
        public NprjFileCollectionChangedMessage(ObservableCollection<NprjFile> templatesList)
            : base(templatesList)
        {
        }
    }

}
