using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lanbenia.pnds.viewmodel.modules.oscilloscope;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    /// <summary>
    /// One plot of the oscilloscope: an image the subclass draws into, redrawn on the render loop
    /// whenever the container asks for it. The mouse pans the time window (right button), zooms it
    /// (wheel) and selects a range (left button); the container's view port is the time window.
    /// </summary>
    internal abstract class PnDOscilloscopeViewBase : Grid, IPnDOscilloscopeView, INotifyPropertyChanged
    {
        private const double ZoomStep = 1.2;
        private uint _redrawCheck;
        private PnDViewPort _lastViewPort;
        private Point _panStart;

        protected PnDOscilloscopeViewBase(IPnDOscilloscopeViewContainer container)
        {
            Container = container;
            ImageViewport = new Image();
            Children.Add(ImageViewport);
            ClipToBounds = true;
            // A transparent background makes the whole plot take mouse input.
            Background = Brushes.Transparent;
            MouseEnter += (_, _) => SetMouseOver(true);
            MouseLeave += (_, _) => SetMouseOver(false);
            Unloaded += (_, _) => CompositionTarget.Rendering -= CompositionTargetRendering;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract event TimeTicksChangedEventHandler TimeTicksChanged;

        public abstract event ViewPortChangedEventHandler ViewPortWorldChanged;

        public abstract ReadOnlyObservableCollection<IOscilloscopeChannelViewModel> Channels { get; set; }

        /// <summary>
        /// The time window shown, shared by all plots of the container.
        /// </summary>
        public PnDViewPort ViewPortWorld
        {
            get => Container.ViewPortWorld;
            set => Container.ViewPortWorld = value;
        }

        protected IPnDOscilloscopeViewContainer Container { get; }

        protected Image ImageViewport { get; }

        protected double StartTime => ViewPortWorld.StartTime;

        protected double EndTime => ViewPortWorld.EndTime;

        /// <summary>The length of the time window.</summary>
        protected double ScaleWidth => ViewPortWorld.Width;

        protected bool AutoScroll
        {
            get => Container.AutoScroll;
            set => Container.AutoScroll = value;
        }

        protected bool Panning => Container.Panning;

        protected bool MouseOver => Container.MouseOver;

        /// <summary>True while the left button drags a selection in this plot.</summary>
        protected bool Selecting { get; private set; }

        /// <summary>Where the current selection started.</summary>
        protected Point StartMousePoint { get; private set; }

        /// <summary>
        /// Zooms a channel's value range with the mouse wheel about the value under the mouse;
        /// percentageY is the mouse height from the middle of the axis, +0.5 at the top and -0.5 at
        /// the bottom. Wheel up narrows the range.
        /// </summary>
        public static void CalculateChannelMixMax(MouseWheelEventArgs e, IOscilloscopeChannelViewModel channel, double percentageY)
        {
            if (channel is not OscilloscopeChannelViewModel scChannel)
            {
                return;
            }
            double range = scChannel.Max - scChannel.Min;
            double origin = (scChannel.Max + scChannel.Min) / 2 + percentageY * range;
            double factor = e.Delta > 0 ? 1 / ZoomStep : ZoomStep;
            double min = origin - (origin - scChannel.Min) * factor;
            double max = origin + (scChannel.Max - origin) * factor;
            scChannel.Min = min;
            scChannel.Max = max;
            e.Handled = true;
        }

        protected abstract void OnViewPortWorldChanged(bool forcedUpdate = false);

        protected abstract void Draw(bool forceDrawDataCharts);

        protected abstract void UpdateMarker();

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Redraws once per frame when the container asked for it, first telling the subclass of a
        /// new time window.
        /// </summary>
        protected void CompositionTargetRendering(object sender, EventArgs e)
        {
            if (!Container.CheckNeedsRedraw(ref _redrawCheck))
            {
                return;
            }
            PnDViewPort viewPort = ViewPortWorld;
            if (!ReferenceEquals(viewPort, _lastViewPort))
            {
                _lastViewPort = viewPort;
                OnViewPortWorldChanged();
            }
            Draw(false);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (CaptureMouse())
            {
                StartMousePoint = e.GetPosition(this);
                Selecting = true;
                Container.GlobalSelecting = true;
                Container.DoMouseMoved(this, true);
                Container.SetNeedsRedraw();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Selecting)
            {
                Selecting = false;
                Container.GlobalSelecting = false;
                ReleaseMouseCapture();
                Container.DoMouseMoved(this, false);
                Container.SetNeedsRedraw();
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            if (CaptureMouse())
            {
                _panStart = e.GetPosition(this);
                Container.Panning = true;
                AutoScroll = false;
            }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (Panning)
            {
                Container.Panning = false;
                ReleaseMouseCapture();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point position = e.GetPosition(this);
            if (Panning && ActualWidth > 0)
            {
                // Dragging right moves the window back in time.
                ViewPortWorld = ViewPortWorld.Offset(-(position.X - _panStart.X) * ScaleWidth / ActualWidth);
                _panStart = position;
            }
            Container.DoMouseMoved(this, Selecting);
            Container.SetNeedsRedraw();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (ActualWidth <= 0)
            {
                return;
            }
            // The time under the mouse stays where it is; wheel up narrows the window.
            double origin = StartTime + e.GetPosition(this).X / ActualWidth * ScaleWidth;
            ViewPortWorld = ViewPortWorld.Zoom(origin, e.Delta > 0 ? 1 / ZoomStep : ZoomStep);
            AutoScroll = false;
            e.Handled = true;
        }

        private void SetMouseOver(bool mouseOver)
        {
            Container.MouseOver = mouseOver;
            Container.DoMouseMoved(this, Selecting);
            Container.SetNeedsRedraw();
        }
    }
}
