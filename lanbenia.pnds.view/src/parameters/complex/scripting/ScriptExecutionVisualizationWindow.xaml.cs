using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Nodify;
using lanbenia.pnds.viewmodel.parameters.complex.scripting;
using lanbenia.wpfbase.controls;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.pnds.view.parameters.complex.scripting;

public partial class ScriptExecutionVisualizationWindow : DialogWindow, IModelessDialog
{
    public ScriptExecutionVisualizationWindow()
    {
        InitializeComponent();
        this.Closed += OnWindowClosed;
        this.Loaded += OnLoaded;
        this.Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Subscriptions depend on DataContext already being set at Loaded; a DataContext assigned
        // later is never subscribed.
        if (DataContext is ScriptExecutionVisualizationViewModel viewModel)
        {
            viewModel.Graph.BringIntoViewRequested += OnBringIntoViewRequested;
            viewModel.CloseRequested += OnViewModelCloseRequested;
        }
    }

    /// <summary>
    /// Unloaded undoes exactly what Loaded added, so repeated load cycles don't stack handlers.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is ScriptExecutionVisualizationViewModel viewModel)
        {
            viewModel.Graph.BringIntoViewRequested -= OnBringIntoViewRequested;
            viewModel.CloseRequested -= OnViewModelCloseRequested;
        }
    }

    private void OnViewModelCloseRequested(object sender, DialogCloseRequestEventArgs e)
    {
        SystemCommands.CloseWindow(this);
    }

    /// <summary>
    /// Once the graph editor has been measured and laid out (so connector positions and the canvas
    /// area are known), refresh the graph layout, fit the graph to the window and
    /// reveal it. Everything happens invisibly behind the loading overlay.
    /// </summary>
    private void OnGraphEditorLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is ScriptExecutionVisualizationViewModel viewModel)
        {
            viewModel.Graph.RefreshLayout();
        }

        // Queued at Loaded priority so the fit runs after this layout pass has placed the nodes;
        // fitting right away could use stale bounds.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
        {
            UCScriptGraphZoomControls.FitToWindow(GraphEditor);
            // The editor and overlay change together, and only after the fit, so the graph is
            // never shown or usable unfitted.
            GraphEditor.IsEnabled = true;
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }));
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);

        // The graph editor is disabled while the view is loading; swallow keyboard input so the
        // title bar buttons (close/maximize/minimize) cannot be triggered in that window.
        if (LoadingOverlay.Visibility == Visibility.Visible)
        {
            e.Handled = true;
        }
    }

    private void OnBringIntoViewRequested(object sender, Point canvasLocation)
    {
        UCScriptGraphZoomControls.PanIntoView(GraphEditor, canvasLocation);
    }

    private void OnGraphCanvasSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is ScriptExecutionVisualizationViewModel viewModel)
        {
            // Only the height is passed on to the graph; width changes are not forwarded.
            viewModel.Graph.CanvasHeight = e.NewSize.Height;
        }
    }

    private void OnWindowClosed(object sender, EventArgs e)
    {
        if (DataContext is ScriptExecutionVisualizationViewModel viewModel)
        {
            // Runs once per window; the handler removes itself afterwards.
            viewModel.Detach();
        }

        this.Closed -= OnWindowClosed;
    }

    private void ExecutionWindow_Closing(object sender, CancelEventArgs e)
    {
        if (DataContext is ScriptExecutionVisualizationViewModel viewModel)
        {
            // The view model decides whether closing is cancelled; Closed, and with it Detach,
            // follows only when this returns false.
            e.Cancel = viewModel.OnClosingExecutionWindow();
        }
    }

    private void ExitButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is ScriptExecutionVisualizationViewModel)
        {
            SystemCommands.CloseWindow(this);
        }
    }
} // class ScriptExecutionVisualizationWindow

/// <summary>
/// Stock Nodify <see cref="StepConnection"/> with a configurable bend position: the vertical
/// segment between the source and target rows is drawn a fixed distance (<see
/// cref="StepConnection.Spacing"/>) before the target input pin rather than halfway between the
/// columns.
/// </summary>
public class ScriptStepConnection : StepConnection
{
    /// <summary>
    /// Computes the two bend points of the step connection path.
    /// </summary>
    public static (Point firstBendPoint, Point secondBendPoint) ComputeBendPoints(Point source, Point target, double spacing)
    {
        // Forward connections bend just before the target input pin (never before the source);
        // connections that go backwards bend just behind the target pin (never beyond the source).
        var bendX = target.X >= source.X
            ? Math.Max(source.X, target.X - spacing)
            : Math.Min(source.X, target.X + spacing);
        // Worked example: source (0,10), target (100,50), spacing 20 gives bends (80,10) and
        // (80,50). If target.X - spacing would fall left of source.X, the bend sits at source.X,
        // so the first bend equals the source point.
        return (new Point(bendX, source.Y), new Point(bendX, target.Y));
    }

    protected override ((Point ArrowStartSource, Point ArrowStartTarget), (Point ArrowEndSource, Point ArrowEndTarget))
        DrawLineGeometry(System.Windows.Media.StreamGeometryContext context, Point source, Point target)
    {
        var (bendPoint1, bendPoint2) = ComputeBendPoints(source, target, this.Spacing);

        context.BeginFigure(source, isFilled: false, isClosed: false);

        var previous = source;
        foreach (var point in new[] { bendPoint1, bendPoint2, target })
        {
            // A bend that coincides with the previous point would add a zero-length segment, so it
            // is skipped; this happens when the bend is clamped to source.X or when source and
            // target share a row.
            if (point == previous)
            {
                continue;
            }

            context.LineTo(point, true, false);
            previous = point;
        }

        // The arrow direction pairs are returned even when a bend was skipped, so they may hold
        // two equal points.
        return ((source, bendPoint1), (bendPoint2, target));
    }
} // class ScriptStepConnection
