using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace lanbenia.wpfbase.bindings
{
    /// <summary>
    /// Keeps track of the list boxes of all group holders, so a selection in one of them can
    /// clear the others. A list box joins by setting the attached property IsGroupHolderListBox to
    /// true in XAML and leaves when it is set to false; list boxes that are gone are forgotten.
    /// </summary>
    public static class AllGroupHolderListBox
    {
        private static readonly List<WeakReference<ListBox>> listBoxes = new List<WeakReference<ListBox>>();

        public static readonly DependencyProperty IsGroupHolderListBoxProperty =
            DependencyProperty.RegisterAttached("IsGroupHolderListBox", typeof(bool), typeof(AllGroupHolderListBox),
                new PropertyMetadata(false, IsGroupHolderListBoxChanged));

        public static bool GetIsGroupHolderListBox(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsGroupHolderListBoxProperty);
        }

        public static void SetIsGroupHolderListBox(DependencyObject obj, bool value)
        {
            obj.SetValue(IsGroupHolderListBoxProperty, value);
        }

        /// <summary>
        /// The list boxes of all group holders that still exist.
        /// </summary>
        public static List<Control> ListBoxControls()
        {
            List<Control> controls = new List<Control>();
            listBoxes.RemoveAll(reference => !reference.TryGetTarget(out _));
            foreach (WeakReference<ListBox> reference in listBoxes)
            {
                if (reference.TryGetTarget(out ListBox listBox))
                {
                    controls.Add(listBox);
                }
            }
            return controls;
        }

        private static void IsGroupHolderListBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListBox listBox)
            {
                return;
            }
            listBoxes.RemoveAll(reference => !reference.TryGetTarget(out ListBox target) || target == listBox);
            if ((bool)e.NewValue)
            {
                listBoxes.Add(new WeakReference<ListBox>(listBox));
            }
        }
    }
}
