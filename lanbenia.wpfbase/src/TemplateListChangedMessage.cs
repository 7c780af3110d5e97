/*
 * Narrows the collection-changed message to template lists, passing the given collection unchanged
 * to the base value.
 */
using lanbenia.pnds.model.files;
using System.Collections.ObjectModel;

namespace lanbenia.wpfbase.messages
{
    public class TemplateListChangedMessage : NprjFileCollectionChangedMessage
    {
        public TemplateListChangedMessage(ObservableCollection<NprjFile> templatesList)
            : base(templatesList)
        {
        }
    }
}
