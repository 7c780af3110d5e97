// Replacement for the Nodify package (a WPF node editor), which no registry here serves: a plain
// working editor with only the members that the script graph views call. Items stand on a canvas at
// their ItemContainer.Location, connections are drawn below them from ConnectionTemplate, and the
// viewport (location in canvas units, zoom) pans with a drag on the background and zooms with the wheel.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("https://miroiu.github.io/nodify", "Nodify")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Nodify
{
    /// <summary>
    /// The canvas of a node graph: shows ItemsSource as nodes and Connections as lines, within a
    /// viewport that can be panned and zoomed.
    /// </summary>
    public class NodifyEditor : ItemsControl
    {
        /// <summary>
        /// The zoom limits are fixed constants here, while Nodify's editor exposes them as the
        /// MinViewportZoom and MaxViewportZoom properties; CoerceViewportZoom clamps every zoom
        /// value to them.
        /// </summary>
        private const double ZoomStep = 1.25, MinZoom = 0.1, MaxZoom = 2.0;
        private Point? panStart;

        public static readonly DependencyProperty ConnectionsProperty = DependencyProperty.Register(
            nameof(Connections), typeof(IEnumerable), typeof(NodifyEditor));

        public static readonly DependencyProperty ConnectionTemplateProperty = DependencyProperty.Register(
            nameof(ConnectionTemplate), typeof(DataTemplate), typeof(NodifyEditor));

        public static readonly DependencyProperty ViewportLocationProperty = DependencyProperty.Register(
            nameof(ViewportLocation), typeof(Point), typeof(NodifyEditor),
            new FrameworkPropertyMetadata(new Point(0, 0), OnViewportChanged));

        public static readonly DependencyProperty ViewportZoomProperty = DependencyProperty.Register(
            nameof(ViewportZoom), typeof(double), typeof(NodifyEditor),
            new FrameworkPropertyMetadata(1.0, OnViewportChanged, CoerceViewportZoom));

        private static readonly DependencyPropertyKey ViewportSizePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ViewportSize), typeof(Size), typeof(NodifyEditor), new PropertyMetadata(Size.Empty));

        public static readonly DependencyProperty ViewportSizeProperty = ViewportSizePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey ItemsExtentPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ItemsExtent), typeof(Rect), typeof(NodifyEditor), new PropertyMetadata(Rect.Empty));

        public static readonly DependencyProperty ItemsExtentProperty = ItemsExtentPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey ViewportTransformPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ViewportTransform), typeof(Transform), typeof(NodifyEditor), new PropertyMetadata(Transform.Identity));

        public static readonly DependencyProperty ViewportTransformProperty = ViewportTransformPropertyKey.DependencyProperty;

        static NodifyEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NodifyEditor), new FrameworkPropertyMetadata(typeof(NodifyEditor)));
            ClipToBoundsProperty.OverrideMetadata(typeof(NodifyEditor), new FrameworkPropertyMetadata(true));
        }

        public NodifyEditor()
        {
            LayoutUpdated += (_, _) => UpdateItemsExtent();
        }

        /// <summary>The connections, each shown through ConnectionTemplate.</summary>
        public IEnumerable Connections
        {
            get => (IEnumerable)GetValue(ConnectionsProperty);
            set => SetValue(ConnectionsProperty, value);
        }

        public DataTemplate ConnectionTemplate
        {
            get => (DataTemplate)GetValue(ConnectionTemplateProperty);
            set => SetValue(ConnectionTemplateProperty, value);
        }

        /// <summary>The canvas point shown at the top left corner of the editor.</summary>
        public Point ViewportLocation
        {
            get => (Point)GetValue(ViewportLocationProperty);
            set => SetValue(ViewportLocationProperty, value);
        }

        /// <summary>The scale of the canvas: 1 is 100 %.</summary>
        public double ViewportZoom
        {
            get => (double)GetValue(ViewportZoomProperty);
            set => SetValue(ViewportZoomProperty, value);
        }

        /// <summary>The size of the editor on screen (control space).</summary>
        public Size ViewportSize => (Size)GetValue(ViewportSizeProperty);

        /// <summary>The bounds of all items, in canvas space; empty without items.</summary>
        public Rect ItemsExtent => (Rect)GetValue(ItemsExtentProperty);

        /// <summary>Maps canvas space to control space; the template applies it to items and connections.</summary>
        public Transform ViewportTransform => (Transform)GetValue(ViewportTransformProperty);

        public void ZoomIn() => ZoomAtCenter(ViewportZoom * ZoomStep);

        public void ZoomOut() => ZoomAtCenter(ViewportZoom / ZoomStep);

        /// <summary>
        /// Zooms so that every item is visible and centres them.
        /// </summary>
        public void FitToScreen()
        {
            Rect extent = ItemsExtent;
            Size size = ViewportSize;
            if (extent.IsEmpty || size.IsEmpty || size.Width <= 0 || size.Height <= 0)
            {
                return;
            }
            double zoom = Math.Min(size.Width / Math.Max(extent.Width, 1), size.Height / Math.Max(extent.Height, 1));
            ViewportZoom = zoom;
            zoom = ViewportZoom;
            ViewportLocation = new Point(
                extent.X + extent.Width / 2 - size.Width / zoom / 2,
                extent.Y + extent.Height / 2 - size.Height / zoom / 2);
        }

        protected override DependencyObject GetContainerForItemOverride() => new ItemContainer();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is ItemContainer;

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            SetValue(ViewportSizePropertyKey, sizeInfo.NewSize);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            Point mouse = e.GetPosition(this);
            Point canvasPoint = ToCanvas(mouse);
            ViewportZoom = e.Delta > 0 ? ViewportZoom * ZoomStep : ViewportZoom / ZoomStep;
            ViewportLocation = new Point(canvasPoint.X - mouse.X / ViewportZoom, canvasPoint.Y - mouse.Y / ViewportZoom);
            e.Handled = true;
        }

        /// <summary>
        /// A left-button drag that nothing else has handled pans the viewport here, while in Nodify
        /// a left drag on the background draws a selection rectangle and panning uses the right
        /// mouse button by default.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled && CaptureMouse())
            {
                panStart = e.GetPosition(this);
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (panStart is Point start && IsMouseCaptured)
            {
                Point now = e.GetPosition(this);
                ViewportLocation -= (now - start) / ViewportZoom;
                panStart = now;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            panStart = null;
            ReleaseMouseCapture();
        }

        private Point ToCanvas(Point controlPoint)
            => new Point(ViewportLocation.X + controlPoint.X / ViewportZoom, ViewportLocation.Y + controlPoint.Y / ViewportZoom);

        private void ZoomAtCenter(double zoom)
        {
            Point center = ToCanvas(new Point(ViewportSize.Width / 2, ViewportSize.Height / 2));
            ViewportZoom = zoom;
            ViewportLocation = new Point(center.X - ViewportSize.Width / 2 / ViewportZoom, center.Y - ViewportSize.Height / 2 / ViewportZoom);
        }

        private void UpdateItemsExtent()
        {
            Rect extent = Rect.Empty;
            for (int i = 0; i < Items.Count; i++)
            {
                if (ItemContainerGenerator.ContainerFromIndex(i) is ItemContainer container)
                {
                    extent.Union(new Rect(container.Location, container.RenderSize));
                }
            }
            if (extent != ItemsExtent)
            {
                SetValue(ItemsExtentPropertyKey, extent);
            }
        }

        private static object CoerceViewportZoom(DependencyObject d, object value) => Math.Clamp((double)value, MinZoom, MaxZoom);

        private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (NodifyEditor)d;
            var transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(-editor.ViewportLocation.X, -editor.ViewportLocation.Y));
            transform.Children.Add(new ScaleTransform(editor.ViewportZoom, editor.ViewportZoom));
            transform.Freeze();
            editor.SetValue(ViewportTransformPropertyKey, transform);
        }
    }

    /// <summary>
    /// Holds one node on the editor's canvas at Location (canvas space).
    /// </summary>
    public class ItemContainer : ContentControl
    {
        /// <summary>
        /// Unlike Nodify's ItemContainer, this one has no selection and cannot be dragged by the
        /// user: it only places its content on the canvas at Location.
        /// </summary>
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(
            nameof(Location), typeof(Point), typeof(ItemContainer),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsParentArrange, OnLocationChanged));

        public Point Location
        {
            get => (Point)GetValue(LocationProperty);
            set => SetValue(LocationProperty, value);
        }

        private static void OnLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var point = (Point)e.NewValue;
            Canvas.SetLeft((UIElement)d, point.X);
            Canvas.SetTop((UIElement)d, point.Y);
        }
    }
}
