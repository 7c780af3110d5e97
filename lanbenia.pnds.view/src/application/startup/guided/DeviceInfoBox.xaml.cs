/*
 * A WPF user control that shows one device as a card, with its name, type, optional bus, extra
 * info items, an image, and optional selection and quantity controls, all held in dependency
 * properties for binding. The image falls back to one shared vector-drawn placeholder bitmap,
 * built once in a static field and used both as the property's default and, through coercion,
 * whenever null is assigned. Selection and quantity actions go to commands and parameters set by
 * the binding source. The code-behind stores these values and has no logic of its own.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using lanbenia.pnds.view.Properties;

namespace lanbenia.pnds.view.application.startup.guided
{
    public partial class DeviceInfoBox : UserControl
    {
        /// <summary>
        /// Text properties default to an empty string rather than null, so an unbound card shows
        /// blank text.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register(
                nameof(DeviceName),
                typeof(string),
                typeof(DeviceInfoBox),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DeviceTypeProperty =
            DependencyProperty.Register(
                nameof(DeviceType),
                typeof(string),
                typeof(DeviceInfoBox),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty BusTypeProperty =
            DependencyProperty.Register(
                nameof(BusType),
                typeof(string),
                typeof(DeviceInfoBox),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to true, unlike the selection and quantity flags further down, which default to
        /// false.
        /// </summary>
        public static readonly DependencyProperty ShowBusProperty =
            DependencyProperty.Register(
                nameof(ShowBus),
                typeof(bool),
                typeof(DeviceInfoBox),
                new PropertyMetadata(true));

        /// <summary>
        /// Takes any enumerable of items and is null until it is set.
        /// </summary>
        public static readonly DependencyProperty AdditionalInfoProperty =
            DependencyProperty.Register(
                nameof(AdditionalInfo),
                typeof(IEnumerable),
                typeof(DeviceInfoBox),
                new PropertyMetadata(null));

        public DeviceInfoBox()
        {
            InitializeComponent();
        }

        public static void WarmUp()
        {
        }

        /// <summary>
        /// The CLR wrappers only call GetValue and SetValue; WPF bindings and styles write to the
        /// dependency property directly, so logic added to a setter would not run for them.
        /// </summary>
        public string DeviceName
        {
            get => (string)GetValue(DeviceNameProperty);
            set => SetValue(DeviceNameProperty, value);
        }

        public string DeviceType
        {
            get => (string)GetValue(DeviceTypeProperty);
            set => SetValue(DeviceTypeProperty, value);
        }

        public string BusType
        {
            get => (string)GetValue(BusTypeProperty);
            set => SetValue(BusTypeProperty, value);
        }

        public bool ShowBus
        {
            get => (bool)GetValue(ShowBusProperty);
            set => SetValue(ShowBusProperty, value);
        }

        public IEnumerable? AdditionalInfo
        {
            get => (IEnumerable?)GetValue(AdditionalInfoProperty);
            set => SetValue(AdditionalInfoProperty, value);
        }

        // Built once per application lifetime and shared by every DeviceInfoBox via
        // the DependencyProperty default and the coerce callback below.
        private static readonly ImageSource DefaultImageSource = CreateNoImageAvailablePlaceholder();

        /// <summary>
        /// This registration must stay below DefaultImageSource, because static field initializers
        /// run in textual order; if it were moved above, the default would be registered as null.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(
                nameof(ImageSource),
                typeof(ImageSource),
                typeof(DeviceInfoBox),
                new PropertyMetadata(
                    DefaultImageSource,
                    propertyChangedCallback: null,
                    CoerceImageSource));

        /// <summary>
        /// Exposes the same shared instance that is used as the default, so other code can reuse
        /// the placeholder or compare against it.
        /// </summary>
        public static ImageSource NoImageAvailablePlaceholder => DefaultImageSource;

        // Assigning null still resolves to the placeholder. An explicitly assigned image wins.
        private static object CoerceImageSource(DependencyObject d, object baseValue) =>
            baseValue ?? DefaultImageSource;

        /// <summary>
        /// Builds a vector placeholder with a "no image available"-style look: a rounded
        /// rectangle frame, a small picture glyph with a strike-through and the caption in
        /// Resources.DeviceInfoBox_NoImageAvailable (translatable). Padded by 6 units and
        /// rendered once to a RenderTargetBitmap at 384 DPI.
        /// </summary>
        private static RenderTargetBitmap CreateNoImageAvailablePlaceholder()
        {
            // A single frozen gray brush strokes the glyph and fills the caption; freezing it lets
            // the shared bitmap use it without change tracking.
            var brush = new SolidColorBrush(Color.FromRgb(158, 158, 158));
            brush.Freeze();

            // A 3-unit pen with round caps and joins, frozen like the brush.
            var pen = new Pen(brush, 3)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                LineJoin = PenLineJoin.Round
            };
            pen.Freeze();

            // The glyph is laid out in a space about 100 units wide: the frame spans x 30 to 70
            // and y 24 to 56, so its centre is at x 50.
            var glyph = new GeometryGroup();
            glyph.Children.Add(new RectangleGeometry(new Rect(30, 24, 40, 32), 4, 4)); // frame
            glyph.Children.Add(new EllipseGeometry(new Point(41, 34), 4, 4)); // sun
            // An open, unfilled figure, so the mountain ridge is only stroked, never filled.
            var mountain = new PathFigure { StartPoint = new Point(32, 53), IsClosed = false, IsFilled = false };
            mountain.Segments.Add(new PolyLineSegment(new[] { new Point(45, 41), new Point(54, 49), new Point(60, 44), new Point(68, 52) }, true));
            glyph.Children.Add(new PathGeometry(new[] { mountain })); // mountain
            // The strike-through runs from (26,60) to (74,20), reaching 4 units past the frame on
            // each side.
            glyph.Children.Add(new LineGeometry(new Point(26, 60), new Point(74, 20))); // diagonal strike-through
            glyph.Freeze();

            // A null brush with a pen means the glyph is outline only.
            var glyphDrawing = new GeometryDrawing(null, pen, glyph);
            glyphDrawing.Freeze();

            // The caption comes from the resource string and is shaped for the current UI culture
            // in 11-unit Segoe UI.
            var formattedText = new FormattedText(
                Properties.Resources.DeviceInfoBox_NoImageAvailable,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                11,
                brush,
                1.0);
            // Centres the caption on x 50, the frame's centre; for a caption 60 units wide the
            // origin is x 20, so the text spans 20 to 80, with its top at y 66, below the frame
            // and the strike-through.
            var textGeometry = formattedText.BuildGeometry(new Point(50 - formattedText.Width / 2, 66));

            // The caption is filled with no pen, the opposite of the glyph drawing.
            var labelDrawing = new GeometryDrawing(brush, null, textGeometry);
            labelDrawing.Freeze();

            var group = new DrawingGroup();
            group.Children.Add(glyphDrawing);
            group.Children.Add(labelDrawing);
            group.Freeze();

            // The bitmap is sized from the measured bounds of both drawings, so a longer
            // translated caption widens the image rather than being clipped.
            var bounds = group.Bounds;
            // Pads 6 units on every side; for bounds at x 24 with width 52, the view box starts at
            // x 18 with width 64.
            var viewBox = new Rect(
                bounds.X - 6,
                bounds.Y - 6,
                bounds.Width + 12,
                bounds.Height + 12);

            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                // Shifts the drawing so the view box's top-left corner lands at (0,0), where the
                // bitmap starts.
                context.PushTransform(new TranslateTransform(-viewBox.X, -viewBox.Y));
                context.DrawDrawing(group);
                context.Pop();
            }

            // 384 DPI is four times 96, so the pixel count is the view box size times 4, rounded
            // up; a 64-unit width gives 256 pixels, yet the bitmap still measures 64
            // device-independent units and stays sharp when scaled up.
            var bitmap = new RenderTargetBitmap(
                (int)Math.Ceiling(viewBox.Width * 4),
                (int)Math.Ceiling(viewBox.Height * 4),
                384,
                384,
                PixelFormats.Pbgra32);
            bitmap.Render(visual);
            // Frozen so every DeviceInfoBox can share this one instance through the static field.
            bitmap.Freeze();

            return bitmap;
        }

        /// <summary>
        /// Because of the coercion, reading this gives the placeholder rather than null when null
        /// was assigned.
        /// </summary>
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register(
                nameof(IsSelectable),
                typeof(bool),
                typeof(DeviceInfoBox),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                nameof(IsSelected),
                typeof(bool),
                typeof(DeviceInfoBox),
                new PropertyMetadata(false));

        /// <summary>
        /// Selection is not handled in this code-behind; the bound command and its parameter carry
        /// it out.
        /// </summary>
        public static readonly DependencyProperty SelectCommandProperty =
            DependencyProperty.Register(
                nameof(SelectCommand),
                typeof(ICommand),
                typeof(DeviceInfoBox),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SelectCommandParameterProperty =
            DependencyProperty.Register(
                nameof(SelectCommandParameter),
                typeof(object),
                typeof(DeviceInfoBox),
                new PropertyMetadata(null));

        public bool IsSelectable
        {
            get => (bool)GetValue(IsSelectableProperty);
            set => SetValue(IsSelectableProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public ICommand? SelectCommand
        {
            get => (ICommand?)GetValue(SelectCommandProperty);
            set => SetValue(SelectCommandProperty, value);
        }

        public object? SelectCommandParameter
        {
            get => GetValue(SelectCommandParameterProperty);
            set => SetValue(SelectCommandParameterProperty, value);
        }

        public static readonly DependencyProperty ShowQuantityProperty =
            DependencyProperty.Register(
                nameof(ShowQuantity),
                typeof(bool),
                typeof(DeviceInfoBox),
                new PropertyMetadata(false));

        /// <summary>
        /// Defaults to 1 and has no coercion or validation, so zero or negative values are stored
        /// as given.
        /// </summary>
        public static readonly DependencyProperty QuantityProperty =
            DependencyProperty.Register(
                nameof(Quantity),
                typeof(int),
                typeof(DeviceInfoBox),
                new PropertyMetadata(1));

        /// <summary>
        /// Decrement and increment are both left to commands from the binding source.
        /// </summary>
        public static readonly DependencyProperty DecrementQuantityCommandProperty =
            DependencyProperty.Register(
                nameof(DecrementQuantityCommand),
                typeof(ICommand),
                typeof(DeviceInfoBox),
                new PropertyMetadata(null));

        public static readonly DependencyProperty IncrementQuantityCommandProperty =
            DependencyProperty.Register(
                nameof(IncrementQuantityCommand),
                typeof(ICommand),
                typeof(DeviceInfoBox),
                new PropertyMetadata(null));

        /// <summary>
        /// One parameter is shared by both quantity commands.
        /// </summary>
        public static readonly DependencyProperty QuantityCommandParameterProperty =
            DependencyProperty.Register(
                nameof(QuantityCommandParameter),
                typeof(object),
                typeof(DeviceInfoBox),
                new PropertyMetadata(null));

        public bool ShowQuantity
        {
            get => (bool)GetValue(ShowQuantityProperty);
            set => SetValue(ShowQuantityProperty, value);
        }

        public int Quantity
        {
            get => (int)GetValue(QuantityProperty);
            set => SetValue(QuantityProperty, value);
        }

        public ICommand? DecrementQuantityCommand
        {
            get => (ICommand?)GetValue(DecrementQuantityCommandProperty);
            set => SetValue(DecrementQuantityCommandProperty, value);
        }

        public ICommand? IncrementQuantityCommand
        {
            get => (ICommand?)GetValue(IncrementQuantityCommandProperty);
            set => SetValue(IncrementQuantityCommandProperty, value);
        }

        public object? QuantityCommandParameter
        {
            get => GetValue(QuantityCommandParameterProperty);
            set => SetValue(QuantityCommandParameterProperty, value);
        }
    }
}
