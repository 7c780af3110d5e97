/*
 * Plain data entry describing one selectable control: the view-model Type to create, its title,
 * description and preview width, and a Detach hook.
 */
using System.Windows.Controls;
using System;
using lanbenia.pnds.viewmodel.modules;

namespace lanbenia.pnds.viewmodel.application.shared
{
    public sealed class ComplexItemsControl : IDetachable
    {
        public Type UserControlObject { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int ControlPreviewWidth { get; set; }

        public void Detach()
        {
        }
    }
}
