/*
 * Signals a changed template list by handing the templates collection to
 * NprjFileCollectionChangedMessage's constructor.
 */
using lanbenia.pnds.model.files;
using lanbenia.pnds.service.project.messages;
using System.Collections.ObjectModel;

namespace lanbenia.pnds.service.files.messages;

public class TemplateListChangedMessage : NprjFileCollectionChangedMessage
{
    public TemplateListChangedMessage(ObservableCollection<NprjFile> templatesList) : base(templatesList)
    {
    }
}
