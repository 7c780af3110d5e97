using Nodify;
using lanbenia.pnds.viewmodel.parameters.complex.scripting;
using lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;
using lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanbenia.pnds.view.parameters.complex.scripting
{
    /// <summary>
    /// Zoom controls for the script graph editor canvas.
    /// </summary>
    public partial class UCScriptGraphZoomControls: UserControl
    {
        /// <summary>
        /// Fraction of the viewport extent used for each directional pan step.
        /// </summary>
        private const double PanStepFraction = 0.5;

        /// <summary>
        /// Zoom factor of 100 %.
        /// </summary>
        private const double DefaultZoom = 1.0;

        /// <summary>Tolerance for comparing viewport and scope bounds, in canvas-space units.</summary>
        private const double BoundsEpsilon = 0.001;

        /// <summary>
        /// Kept separately from Editor so the handlers detach from the editor they were attached
        /// to, even after the property has moved on to another editor.
        /// </summary>
        private NodifyEditor _subscribedEditor;
        private ScriptGraphViewModel _subscribedGraph;

        /// <summary>
        /// Identifies the <see cref="Editor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EditorProperty = DependencyProperty.Register(
            nameof(Editor),
            typeof(NodifyEditor),
            typeof(UCScriptGraphZoomControls),
            new PropertyMetadata(OnEditorChanged));

        /// <summary>
        /// Identifies the <see cref="ShowGroupVisualizationToggle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowGroupVisualizationToggleProperty = DependencyProperty.Register(
            nameof(ShowGroupVisualizationToggle),
            typeof(bool),
            typeof(UCScriptGraphZoomControls),
            new PropertyMetadata(false));

        /// <summary>
        /// The four descriptors are shared across instances, and each one is attached per editor
        /// instance. Every AddValueChanged needs a matching RemoveValueChanged, or the editor keeps
        /// this control alive.
        /// </summary>
        private static readonly DependencyPropertyDescriptor s_viewportLocationDescriptor =
            DependencyPropertyDescriptor.FromProperty(NodifyEditor.ViewportLocationProperty, typeof(NodifyEditor));

        private static readonly DependencyPropertyDescriptor s_viewportZoomDescriptor =
            DependencyPropertyDescriptor.FromProperty(NodifyEditor.ViewportZoomProperty, typeof(NodifyEditor));

        private static readonly DependencyPropertyDescriptor s_viewportSizeDescriptor =
            DependencyPropertyDescriptor.FromProperty(NodifyEditor.ViewportSizeProperty, typeof(NodifyEditor));

        private static readonly DependencyPropertyDescriptor s_itemsExtentDescriptor =
            DependencyPropertyDescriptor.FromProperty(NodifyEditor.ItemsExtentProperty, typeof(NodifyEditor));

        public bool ShowGroupVisualizationToggle
        {
            get => (bool)GetValue(ShowGroupVisualizationToggleProperty);
            set => SetValue(ShowGroupVisualizationToggleProperty, value);
        }

        public UCScriptGraphZoomControls()
        {
            InitializeComponent();
            // Unloaded drops both subscriptions. Loaded subscribes again to the current Editor and
            // DataContext.
            Unloaded += (_, _) =>
            {
                UnsubscribeFromEditor();
                UnsubscribeFromGraph();
            };
            Loaded += (_, _) =>
            {
                OnEditorChanged(Editor);
                UnsubscribeFromGraph();
                _subscribedGraph = (DataContext as ScriptDefinitionEditorViewModel)?.Graph
                                ?? (DataContext as ScriptExecutionVisualizationViewModel)?.Graph;
                if (_subscribedGraph != null)
                    _subscribedGraph.ScopeChanged += OnGraphScopeChanged;
            };
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach before reading the new context so a graph never keeps two handlers from this
            // control.
            UnsubscribeFromGraph();

            // Only these two view models expose a graph. With any other DataContext, no scope
            // subscription is made.
            _subscribedGraph = (e.NewValue as ScriptDefinitionEditorViewModel)?.Graph
                            ?? (e.NewValue as ScriptExecutionVisualizationViewModel)?.Graph;

            if (_subscribedGraph != null)
                _subscribedGraph.ScopeChanged += OnGraphScopeChanged;
        }

        private void UnsubscribeFromGraph()
        {
            if (_subscribedGraph == null)
                return;
            _subscribedGraph.ScopeChanged -= OnGraphScopeChanged;
            _subscribedGraph = null;
        }

        private void OnGraphScopeChanged(object sender, EventArgs e)
        {
            // Runs the fit at Loaded priority, after pending layout, so FitToScreen sees the new
            // scope's items extent and not the old one.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                                    new Action(() => Editor?.FitToScreen()));
        }

        /// <summary>
        /// The NodifyEditor this control instance operates on.
        /// </summary>
        public NodifyEditor Editor
        {
            get => (NodifyEditor)GetValue(EditorProperty);
            set => SetValue(EditorProperty, value);
        }

        private static void OnEditorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((UCScriptGraphZoomControls)d).OnEditorChanged((NodifyEditor)e.NewValue);

        private void OnEditorChanged(NodifyEditor newEditor)
        {
            // The old editor is released first, so switching editors leaves exactly one set of
            // handlers attached.
            UnsubscribeFromEditor();

            if (newEditor != null)
            {
                s_viewportLocationDescriptor.AddValueChanged(newEditor, OnEditorViewportChanged);
                s_viewportZoomDescriptor.AddValueChanged(newEditor, OnEditorViewportChanged);
                s_viewportSizeDescriptor.AddValueChanged(newEditor, OnEditorViewportChanged);
                s_itemsExtentDescriptor.AddValueChanged(newEditor, OnEditorViewportChanged);
                _subscribedEditor = newEditor;
            }

            // Refreshes the buttons right away, because no viewport change may follow a new editor
            // (or null).
            UpdateButtonStates();
        }

        private void UnsubscribeFromEditor()
        {
            if (_subscribedEditor == null)
                return;
            s_viewportLocationDescriptor.RemoveValueChanged(_subscribedEditor, OnEditorViewportChanged);
            s_viewportZoomDescriptor.RemoveValueChanged(_subscribedEditor, OnEditorViewportChanged);
            s_viewportSizeDescriptor.RemoveValueChanged(_subscribedEditor, OnEditorViewportChanged);
            s_itemsExtentDescriptor.RemoveValueChanged(_subscribedEditor, OnEditorViewportChanged);
            _subscribedEditor = null;
        }

        private void OnEditorViewportChanged(object sender, EventArgs e) => UpdateButtonStates();

        private void UpdateButtonStates()
        {
            
            // With no editor, all pan buttons stay enabled. Their click handlers then return
            // without doing anything.
            if(Editor == null)
            {
                PanToStartButton.IsEnabled = true;
                PanLeftButton.IsEnabled = true;
                PanUpButton.IsEnabled = true;
                PanDownButton.IsEnabled = true;
                PanRightButton.IsEnabled = true;
                PanToEndButton.IsEnabled = true;
                return;
            }
            // An empty extent gives no bounds to test against, so every direction stays enabled.
            if (Editor.ItemsExtent.IsEmpty)
            {
                PanToStartButton.IsEnabled = true;
                PanLeftButton.IsEnabled = true;
                PanUpButton.IsEnabled = true;
                PanDownButton.IsEnabled = true;
                PanRightButton.IsEnabled = true;
                PanToEndButton.IsEnabled = true;
                return;
            }

            // ViewportSize is in control space, while location and extent are in canvas space.
            // Dividing by zoom makes them comparable. For example, 800 px at zoom 2 covers 400
            // canvas units.
            var viewport = new Rect(Editor.ViewportLocation, new Size(
                ToCanvasSpace(Editor.ViewportSize.Width),
                ToCanvasSpace(Editor.ViewportSize.Height)));

            // "Horizontally" here means only leftward movement. It gates both the step-left and
            // jump-to-start buttons, just as canPanRight gates step-right and jump-to-end.
            var (canPanHorizontally, canPanRight, canPanUp, canPanDown) = GetPanAvailability(Editor.ItemsExtent, viewport);
            PanToStartButton.IsEnabled = canPanHorizontally;
            PanLeftButton.IsEnabled    = canPanHorizontally;
            PanUpButton.IsEnabled      = canPanUp;
            PanDownButton.IsEnabled    = canPanDown;
            PanRightButton.IsEnabled   = canPanRight;
            PanToEndButton.IsEnabled   = canPanRight;
        }

        /// <summary>
        /// Determines which directions the viewport can still pan in, given the overall items extent.
        /// </summary>
        /// <param name="itemsExtent">The bounding box of all items in the editor.</param>
        /// <param name="viewport">The current viewport rectangle in canvas space.</param>
        /// <returns>A tuple of (<c>canPanHorizontally</c>, <c>canPanRight</c>, <c>canPanUp</c>, <c>canPanDown</c>).</returns>
        internal static (bool canPanHorizontally, bool canPanRight, bool canPanUp, bool canPanDown)
            GetPanAvailability(Rect itemsExtent, Rect viewport)
        {
            // The epsilon stops rounding residue from keeping a button enabled once the viewport
            // edge sits on the extent edge. For example, Left 100.0004 against extent Left 100
            // counts as flush.
            bool canPanHorizontally = viewport.Left  > itemsExtent.Left  + BoundsEpsilon;
            bool canPanRight        = viewport.Right < itemsExtent.Right - BoundsEpsilon;
            bool canPanUp           = viewport.Top   > itemsExtent.Top   + BoundsEpsilon;
            bool canPanDown         = viewport.Bottom < itemsExtent.Bottom - BoundsEpsilon;
            return (canPanHorizontally, canPanRight, canPanUp, canPanDown);
        }

        private void OnZoomIn(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            Editor.ZoomIn();
        }

        private void OnZoomOut(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            Editor.ZoomOut();
        }

        /// <summary>
        /// Zooms so the whole graph is visible.
        /// </summary>
        private void OnFitToScreen(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            Editor.FitToScreen();
        }

        private void OnResetZoom(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            ResetZoom(Editor);
        }

        internal static void ResetZoom(NodifyEditor editor)
        {
            editor.ViewportZoom = DefaultZoom;
            // At 100 % the graph's top-left corner goes to the viewport origin. An empty graph
            // goes to the canvas origin.
            editor.ViewportLocation = editor.ItemsExtent.IsEmpty
                ? new Point(0, 0)
                : editor.ItemsExtent.TopLeft;
        }

        /// <summary>
        /// Fits the whole graph into the viewport, at the default (100 %) zoom at most — unlike <see cref="OnFitToScreen"/>,
        /// it never zooms in beyond 100 %; in that case the graph is centered at 100 %.
        /// </summary>
        internal static void FitToWindow(NodifyEditor editor)
        {
            // An empty graph has nothing to fit, so it falls back to 100 % at the origin.
            if (editor.ItemsExtent.IsEmpty)
            {
                ResetZoom(editor);
                return;
            }

            // The fit comes first so its zoom can be inspected. Only when it zoomed beyond 100 %
            // is the zoom cut back and the graph centred.
            editor.FitToScreen();
            if (editor.ViewportZoom > DefaultZoom)
            {
                Rect extent = editor.ItemsExtent;
                editor.ViewportZoom = DefaultZoom;
                // Centre of the extent. For example, X 100 with width 400 gives 300.
                CenterOnLocation(editor, new Point(extent.X + extent.Width / 2, extent.Y + extent.Height / 2));
            }
        }

        private void OnPanLeft(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            // Each step is half the visible canvas width at the current zoom. For example, an 800
            // px viewport at zoom 2 moves 200 canvas units.
            Pan(-PanStep(Editor.ViewportSize.Width), 0);
        }

        private void OnPanRight(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            Pan(PanStep(Editor.ViewportSize.Width), 0);
        }

        private void OnPanUp(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            Pan(0, -PanStep(Editor.ViewportSize.Height));
        }

        private void OnPanDown(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            Pan(0, PanStep(Editor.ViewportSize.Height));
        }

        private void OnPanToStart(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            PanToHorizontalEdge(Editor.ItemsExtent.Left);
        }

        private void OnPanToEnd(object sender, RoutedEventArgs e)
        {
            if (Editor == null)
                return;
            // The viewport's left edge goes to the extent's right edge minus the visible canvas
            // width, so the extent's right edge lines up with the viewport's right edge.
            PanToHorizontalEdge(Editor.ItemsExtent.Right - ToCanvasSpace(Editor.ViewportSize.Width));
        }

        /// <summary>
        /// Positions the viewport's horizontal start at the given canvas-space x, leaving the
        /// vertical position unchanged. No clamping. No-op if there is no editor or the editor
        /// has no items.
        /// </summary>
        private void PanToHorizontalEdge(double x)
        {
            if (Editor == null || Editor.ItemsExtent.IsEmpty)
                return;
            Editor.ViewportLocation = new Point(x, Editor.ViewportLocation.Y);
        }

        private double PanStep(double viewportDimension) => ToCanvasSpace(viewportDimension) * PanStepFraction;

        /// <summary>
        /// Requires a non-null Editor. Every caller checks for null first.
        /// </summary>
        private double ToCanvasSpace(double controlSpaceDimension) => controlSpaceDimension / Editor.ViewportZoom;

        private void Pan(double deltaX, double deltaY)
        {
            Editor.ViewportLocation = new Point(
                Editor.ViewportLocation.X + deltaX,
                Editor.ViewportLocation.Y + deltaY);
        }

        /// <summary>
        /// Brings a canvas point into view at the default (100 %) zoom, without the whole-graph
        /// "Fit to screen" clamps. When the viewport is already at 100 %, keeps the current zoom
        /// and just recenters on the point.
        /// </summary>
        internal static void PanIntoView(NodifyEditor editor, Point canvasLocation, double rightOcclusionMargin = 0)
        {
            // The zoom is only written when it is off by more than the epsilon, so a viewport
            // already at 100 % gets no redundant zoom change.
            if (Math.Abs(editor.ViewportZoom - DefaultZoom) > BoundsEpsilon)
                editor.ViewportZoom = DefaultZoom;

            CenterOnLocation(editor, canvasLocation, rightOcclusionMargin);
        }

        /// <summary>
        /// Centers the editor's viewport on a canvas point at its current zoom level, without changing
        /// the zoom. No-op if the point is already centered.
        /// </summary>
        /// <param name="editor">The editor whose viewport gets centered.</param>
        /// <param name="canvasLocation">The point to center on, in canvas space.</param>
        /// <param name="rightOcclusionMargin">
        /// Width, in control space, of an overlay that occupies the right edge of the editor —
        /// excluded from the centering so the target stays visible beside it.
        /// </param>
        internal static void CenterOnLocation(NodifyEditor editor, Point canvasLocation, double rightOcclusionMargin = 0)
        {
            double zoom = editor.ViewportZoom;
            // The margin is subtracted before converting to canvas space, so the point is centred
            // within the unobscured part. For example, an 1000 px width with a 200 px margin at
            // zoom 1 gives an 800-unit visible width, centred 400 units left of the point.
            double visibleCanvasWidth = (editor.ViewportSize.Width - rightOcclusionMargin) / zoom;
            double canvasViewportHeight = editor.ViewportSize.Height / zoom;
            double newX = canvasLocation.X - visibleCanvasWidth / 2;
            double newY = canvasLocation.Y - canvasViewportHeight / 2;
            // Writing only on a real move avoids a viewport change notification, and with it a
            // button refresh, when the view is already centred.
            if (Math.Abs(newX - editor.ViewportLocation.X) > BoundsEpsilon ||
                Math.Abs(newY - editor.ViewportLocation.Y) > BoundsEpsilon)
            {
                editor.ViewportLocation = new Point(newX, newY);
            }
        }

        /// <summary>
        /// Toggles the graph's auto-navigation when its label is clicked.
        /// </summary>
        private void AutoNavigationLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first matching view model wins. Any other DataContext makes the click do
            // nothing.
            if (DataContext is ScriptDefinitionEditorViewModel definitionEditor)
            {
                definitionEditor.Graph.AutoNavigation = !definitionEditor.Graph.AutoNavigation;
                return;
            }

            if (DataContext is ScriptExecutionVisualizationViewModel executionVisualization)
                executionVisualization.Graph.AutoNavigation = !executionVisualization.Graph.AutoNavigation;
        }
    }
}
