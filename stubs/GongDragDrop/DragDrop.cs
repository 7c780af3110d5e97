// Replacement for the gong-wpf-dragdrop package, which no registry here serves: drag and drop between
// and within items controls, handed to a view model through IDropTarget, with only the members that the
// view models and views of this solution call. A drag starts on an item of an items control marked
// IsDragSource; over an items control marked IsDropTarget its DropHandler (or DefaultDropHandler)
// decides the effect and takes the drop.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Decides what a drag over a drop target does and carries out the drop.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// What is dragged, where it would land, and what the drop target answers.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>The dragged item.</summary>
        object Data { get; }

        /// <summary>The index in the target collection before which the item would be inserted.</summary>
        int InsertIndex { get; }

        /// <summary>The items source of the target items control.</summary>
        IEnumerable TargetCollection { get; }

        /// <summary>The adorner type shown over the target, set by DragOver (see DropTargetAdorners).</summary>
        Type DropTargetAdorner { get; set; }

        /// <summary>The effect the drop would have; None refuses it.</summary>
        DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// The adorners a drop target can ask for.
    /// </summary>
    public static class DropTargetAdorners
    {
        /// <summary>A line where the item would be inserted.</summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    internal sealed class DropInfo : IDropInfo
    {
        public DropInfo(object data, ItemsControl target, DragEventArgs e)
        {
            Data = data;
            TargetCollection = target.ItemsSource ?? target.Items;
            InsertIndex = target.Items.Count;
            for (int i = 0; i < target.Items.Count; i++)
            {
                if (target.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container)
                {
                    Point position = e.GetPosition(container);
                    if (position.Y < container.ActualHeight / 2)
                    {
                        InsertIndex = i;
                        InsertLine = container.TranslatePoint(new Point(0, 0), target).Y;
                        break;
                    }
                    InsertLine = container.TranslatePoint(new Point(0, container.ActualHeight), target).Y;
                }
            }
        }

        public object Data { get; }

        public int InsertIndex { get; }

        public IEnumerable TargetCollection { get; }

        public Type DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; } = DragDropEffects.None;

        /// <summary>The height in the target at which an insertion adorner draws its line.</summary>
        internal double InsertLine { get; }
    }

    /// <summary>
    /// Draws a line across the target where the dragged item would be inserted.
    /// </summary>
    internal sealed class DropTargetInsertionAdorner : Adorner
    {
        private readonly double y;

        public DropTargetInsertionAdorner(UIElement target, double y) : base(target)
        {
            this.y = y;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(new Pen(SystemColors.HighlightBrush, 2), new Point(0, y), new Point(AdornedElement.RenderSize.Width, y));
        }
    }

    /// <summary>
    /// The attached properties that make items controls drag sources and drop targets.
    /// </summary>
    public static class DragDrop
    {
        private static Point dragStart;
        private static object dragItem;
        private static Adorner shownAdorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        /// <summary>
        /// Moves (or, between collections, inserts) the dragged item at the insert index of the target
        /// collection.
        /// </summary>
        public static IDropTarget DefaultDropHandler { get; } = new DefaultDropHandlerImpl();

        public static bool GetIsDragSource(DependencyObject d) => (bool)d.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(DependencyObject d, bool value) => d.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(DependencyObject d) => (bool)d.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(DependencyObject d, bool value) => d.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(DependencyObject d) => (IDropTarget)d.GetValue(DropHandlerProperty);

        public static void SetDropHandler(DependencyObject d, IDropTarget value) => d.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl itemsControl)
            {
                return;
            }
            itemsControl.PreviewMouseLeftButtonDown -= OnDragSourceMouseDown;
            itemsControl.PreviewMouseMove -= OnDragSourceMouseMove;
            if ((bool)e.NewValue)
            {
                itemsControl.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
                itemsControl.PreviewMouseMove += OnDragSourceMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl itemsControl)
            {
                return;
            }
            itemsControl.AllowDrop = (bool)e.NewValue;
            itemsControl.DragOver -= OnDropTargetDragOver;
            itemsControl.DragLeave -= OnDropTargetDragLeave;
            itemsControl.Drop -= OnDropTargetDrop;
            if ((bool)e.NewValue)
            {
                itemsControl.DragOver += OnDropTargetDragOver;
                itemsControl.DragLeave += OnDropTargetDragLeave;
                itemsControl.Drop += OnDropTargetDrop;
            }
        }

        private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            dragStart = e.GetPosition(itemsControl);
            dragItem = null;
            if (e.OriginalSource is DependencyObject source
                && ItemsControl.ContainerFromElement(itemsControl, source) is DependencyObject container)
            {
                dragItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            }
        }

        private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            if (dragItem == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(itemsControl) - dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            object item = dragItem;
            dragItem = null;
            System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(typeof(DragDrop), item), DragDropEffects.Move | DragDropEffects.Copy);
        }

        private static DropInfo CreateDropInfo(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(DragDrop)))
            {
                return null;
            }
            var dropInfo = new DropInfo(e.Data.GetData(typeof(DragDrop)), (ItemsControl)sender, e);
            (GetDropHandler((DependencyObject)sender) ?? DefaultDropHandler).DragOver(dropInfo);
            return dropInfo;
        }

        private static void OnDropTargetDragOver(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = CreateDropInfo(sender, e);
            e.Effects = dropInfo?.Effects ?? DragDropEffects.None;
            e.Handled = true;
            RemoveAdorner();
            if (dropInfo != null && dropInfo.Effects != DragDropEffects.None && dropInfo.DropTargetAdorner == DropTargetAdorners.Insert)
            {
                var target = (UIElement)sender;
                shownAdorner = new DropTargetInsertionAdorner(target, dropInfo.InsertLine);
                AdornerLayer.GetAdornerLayer(target)?.Add(shownAdorner);
            }
        }

        private static void OnDropTargetDragLeave(object sender, DragEventArgs e) => RemoveAdorner();

        private static void OnDropTargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            DropInfo dropInfo = CreateDropInfo(sender, e);
            if (dropInfo != null && dropInfo.Effects != DragDropEffects.None)
            {
                (GetDropHandler((DependencyObject)sender) ?? DefaultDropHandler).Drop(dropInfo);
            }
            e.Handled = true;
        }

        private static void RemoveAdorner()
        {
            if (shownAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(shownAdorner.AdornedElement)?.Remove(shownAdorner);
                shownAdorner = null;
            }
        }

        private sealed class DefaultDropHandlerImpl : IDropTarget
        {
            public void DragOver(IDropInfo dropInfo)
            {
                if (dropInfo.TargetCollection is IList { IsReadOnly: false })
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }

            public void Drop(IDropInfo dropInfo)
            {
                if (dropInfo.TargetCollection is not IList list || list.IsReadOnly)
                {
                    return;
                }
                int insertIndex = Math.Min(dropInfo.InsertIndex, list.Count);
                int oldIndex = list.IndexOf(dropInfo.Data);
                if (oldIndex >= 0)
                {
                    // Removing first shifts every later index down by one.
                    if (oldIndex < insertIndex)
                    {
                        insertIndex--;
                    }
                    if (oldIndex == insertIndex)
                    {
                        return;
                    }
                    list.RemoveAt(oldIndex);
                }
                list.Insert(insertIndex, dropInfo.Data);
            }
        }
    }
}
