// Replacement for the Nodify package (see NodifyEditor.cs): the connection shapes the script graph
// views draw, a line from Source to Target (canvas space) ending in an arrow.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Nodify
{
    /// <summary>
    /// A connection between two points; a subclass draws the line, this class adds the arrow head.
    /// </summary>
    public abstract class BaseConnection : Shape
    {
        private const double ArrowSize = 8;

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(Point), typeof(BaseConnection),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register(
            nameof(Target), typeof(Point), typeof(BaseConnection),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        static BaseConnection()
        {
            StrokeProperty.OverrideMetadata(typeof(BaseConnection), new FrameworkPropertyMetadata(Brushes.DodgerBlue));
            StrokeThicknessProperty.OverrideMetadata(typeof(BaseConnection), new FrameworkPropertyMetadata(2.0));
        }

        public Point Source
        {
            get => (Point)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Point Target
        {
            get => (Point)GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    var (_, (arrowEndSource, arrowEndTarget)) = DrawLineGeometry(context, Source, Target);
                    DrawArrow(context, arrowEndSource, arrowEndTarget);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        /// <summary>
        /// Draws the line and returns the direction of its first and last segments (start and end
        /// point of each), where arrows may go.
        /// </summary>
        protected abstract ((Point ArrowStartSource, Point ArrowStartTarget), (Point ArrowEndSource, Point ArrowEndTarget))
            DrawLineGeometry(StreamGeometryContext context, Point source, Point target);

        private static void DrawArrow(StreamGeometryContext context, Point from, Point to)
        {
            Vector direction = to - from;
            if (direction.Length < double.Epsilon)
            {
                return;
            }
            direction.Normalize();
            var normal = new Vector(-direction.Y, direction.X);
            Point back = to - direction * ArrowSize;
            context.BeginFigure(to, isFilled: true, isClosed: true);
            context.LineTo(back + normal * ArrowSize / 2, true, false);
            context.LineTo(back - normal * ArrowSize / 2, true, false);
        }
    }

    /// <summary>
    /// A connection drawn in right angles: along the source row, down or up at the bend, along the
    /// target row.
    /// </summary>
    public class StepConnection : BaseConnection
    {
        public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(
            nameof(Spacing), typeof(double), typeof(StepConnection),
            new FrameworkPropertyMetadata(20.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>The distance the line keeps from a connector before it bends.</summary>
        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        protected override ((Point ArrowStartSource, Point ArrowStartTarget), (Point ArrowEndSource, Point ArrowEndTarget))
            DrawLineGeometry(StreamGeometryContext context, Point source, Point target)
        {
            // The vertical segment lies halfway between the two points.
            double bendX = (source.X + target.X) / 2;
            var bend1 = new Point(bendX, source.Y);
            var bend2 = new Point(bendX, target.Y);
            context.BeginFigure(source, isFilled: false, isClosed: false);
            context.LineTo(bend1, true, false);
            context.LineTo(bend2, true, false);
            context.LineTo(target, true, false);
            return ((source, bend1), (bend2, target));
        }
    }
}
