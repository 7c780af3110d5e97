/*
 * Defines a mutable axis-aligned rectangle whose Y axis points up, stored as Left, Bottom, width
 * and height. Top and Right are derived as Bottom + height and Left + width. Empty is a sentinel
 * with infinite position and negative infinite size. Setters and the Inflate, Offset and Zoom
 * operations throw when the rectangle is Empty. Static operations return new rectangles; the
 * instance versions assign the result back to this. LineClipping uses region outcodes to test
 * whether a segment touches the rectangle.
 */
using System;
using System.Numerics;
using System.Windows;
using lanbenia.techbase.math;
using Size = System.Windows.Size;
using Vector = System.Windows.Vector;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{
    public struct RectC
    {
        /// <summary>
        /// Each outcode bit records one side of the rectangle that a point lies beyond, so codes
        /// can be combined with OR and tested with AND.
        /// </summary>
        private enum OutCode
        {
            INSIDE = 0b0000,
            LEFT = 0b0001,
            RIGHT = 0b0010,
            BOTTOM = 0b0100,
            TOP = 0b1000,
        };

        private double _width;
        private double _height;

        /// <summary>
        /// Neither this constructor nor the (Point, Size) one checks for negative sizes; only the
        /// four-double constructor and the Width and Height setters do.
        /// </summary>
        public RectC(Size size)
        {
            Left = 0;
            Bottom = 0;
            _width = size.Width;
            _height = size.Height;
        }

        public RectC(Point location, Size size)
        {
            Left = location.X;
            Bottom = location.Y;
            _width = size.Width;
            _height = size.Height;
        }

        /// <summary>
        /// The corners can be given in any order: the smaller coordinates become Left and Bottom,
        /// and the absolute differences become the size. Example: (5, 1) and (2, 4) give Left 2,
        /// Bottom 1, width 3, height 3.
        /// </summary>
        public RectC(Point point1, Point point2)
        {
            Left = point1.X < point2.X ? point1.X : point2.X;
            Bottom = point1.Y < point2.Y ? point1.Y : point2.Y;
            _width = point1.X > point2.X ? point1.X - point2.X : point2.X - point1.X;
            _height = point1.Y > point2.Y ? point1.Y - point2.Y : point2.Y - point1.Y;
        }

        /// <summary>
        /// Treats the vector as the diagonal from point and normalises it in the same way as the
        /// two-point constructor, so negative components are allowed.
        /// </summary>
        public RectC(Point point, Vector vector)
        {
            var point1 = point;
            var point2 = new Point(point.X + vector.X, point.Y + vector.Y);

            Left = point1.X < point2.X ? point1.X : point2.X;
            Bottom = point1.Y < point2.Y ? point1.Y : point2.Y;
            _width = point1.X > point2.X ? point1.X - point2.X : point2.X - point1.X;
            _height = point1.Y > point2.Y ? point1.Y - point2.Y : point2.Y - point1.Y;
        }

        public RectC(double x, double y, double width, double height)
        {
            if (width < 0)
            {
                throw new ArgumentException(Properties.Resources.RectC_RectC_RectC_Width_is_set_to_a_negative_value, "width");
            }

            if (height < 0)
            {
                throw new ArgumentException(Properties.Resources.RectC_RectC_RectC_Height_is_set_to_a_negative_value, "height");
            }

            Left = x;
            Bottom = y;
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Sentinel that IsEmpty compares against. Its negative infinite size lets the guards below
        /// tell it apart from any rectangle built by the validating constructor.
        /// </summary>
        public static RectC Empty => new RectC
        {
            Left = double.PositiveInfinity,
            Bottom = double.PositiveInfinity,
            _width = double.NegativeInfinity,
            _height = double.NegativeInfinity
        };

        public Point BottomRight => new Point(Left + _width, Bottom);

        public Size Size
        {
            get => new Size(_width, _height);
            set
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException(Properties.Resources.RectC_Size_RectC_Size_is_set_on_an_RectC_Empty_rectangle);
                }
                _width = value.Width;
                _height = value.Height;
            }
        }

        public Point Location
        {
            get => new Point(Left, Bottom);
            set 
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException(Properties.Resources.RectC_Location_RectC_Location_is_set_on_an_RectC_Empty_rectangle);
                }
                Left = value.X;
                Bottom = value.Y;
            }
        }

        /// <summary>
        /// True only when all four fields compare equal to Empty's through Equals, so a rectangle
        /// with zero width and height is not empty.
        /// </summary>
        public bool IsEmpty => this == Empty;

        public double Width
        {
            get => _width;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(Properties.Resources.RectC_RectC_RectC_Width_is_set_to_a_negative_value, "value");
                }
                if (IsEmpty)
                {
                    throw new InvalidOperationException(Properties.Resources.RectC_Width_RectC_Width_is_set_on_an_RectC_Empty_rectangle);
                }
                _width = value;
            }
        }
        public double Height
        {
            get => _height;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(Properties.Resources.RectC_RectC_RectC_Height_is_set_to_a_negative_value, "value");
                }
                if (IsEmpty)
                {
                    throw new InvalidOperationException(Properties.Resources.RectC_Height_RectC_Height_is_set_on_an_RectC_Empty_rectangle);
                }
                _height = value;
            }
        }

        public Point BottomLeft => new(Left, Bottom);

        public double Left { get; private set; }

        public double Top => Bottom + _height;

        public double X
        {
            get => Left;
            set
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException(Properties.Resources.RectC_X_RectC_X_is_set_on_an_RectC_Empty_rectangle);
                }
                Left = value;
            }
        }

        public double Right => Left + _width;

        public double Y
        {
            get => Bottom;
            set
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException(Properties.Resources.RectC_Y_RectC_Y_is_set_on_an_RectC_Empty_rectangle);
                }
                Bottom = value;
            }
        }

        public Point TopRight => new(Left + _width, Bottom + _height);

        public double Bottom { get; private set; }

        public Point TopLeft => new(Left, Bottom + _height);

        /// <summary>
        /// Equality compares each of the four stored fields using a tolerance of 0d.
        /// </summary>
        public static bool operator ==(RectC rect1, RectC rect2)
        {
            return rect1.Equals(rect2);
        }

        public static bool operator !=(RectC rect1, RectC rect2)
        {
            return !(rect1 == rect2);
        }

        public static bool Equals(RectC rect1, RectC rect2)
        {
            return DoubleExtensions.IsEqual(rect1.Left, rect2.Left, 0d) && DoubleExtensions.IsEqual(rect1.Bottom, rect2.Bottom, 0d)
                && DoubleExtensions.IsEqual(rect1._width, rect2._width, 0d) && DoubleExtensions.IsEqual(rect1._height, rect2._height, 0d);
        }

        /// <summary>
        /// Moves each side outward by the given amounts, so the total size grows by twice each
        /// amount. Example: (0, 0, 10, 4) inflated by 1 and 2 becomes (-1, -2, 12, 8). A negative
        /// amount shrinks the rectangle, and the constructor throws if the resulting size becomes
        /// negative.
        /// </summary>
        public static RectC Inflate(RectC rect, double width, double height)
        {
            if (!rect.IsEmpty)
            {
              return  new RectC(rect.X - width,
              rect.Y - height,
              rect.Width + 2.0 * width,
              rect.Height + height * 2.0);
            }
            else
            {
                throw new InvalidOperationException(Properties.Resources.RectC_Inflate_Inflate_is_called_on_an_RectC_Empty_rectangle);
            }
        }
        public static RectC Inflate(RectC rect, Size size)
        {
            return Inflate(rect, size.Width, size.Height);
        }

        /// <summary>
        /// Shifts the position and keeps the size; an Empty rectangle throws.
        /// </summary>
        public static RectC Offset(RectC rect, double offsetX, double offsetY)
        {
            if (!rect.IsEmpty)
            {
                return new RectC(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);
            }
            else
            {
                throw new InvalidOperationException(Properties.Resources.RectC_Offset_Offset_is_called_on_an_RectC_Empty_rectangle);
            }
        }
        public static RectC Offset(RectC rect, Vector offsetVector)
        {
            return Offset(rect, offsetVector.X, offsetVector.Y);
        }

        /// <summary>
        /// Returns whether any part of the segment from start to end lies inside or on the
        /// rectangle. Each pass replaces one outside endpoint with its crossing point on an edge,
        /// until both endpoints are inside or both lie beyond the same side.
        /// </summary>
        public static bool LineClipping(RectC rect, Point start, Point end)
        {
            var startOutCode = ComputeOutCode(rect, start);
            var endOutCode = ComputeOutCode(rect, end);

            bool acceptLine = false;

            // Example: rectangle (0, 0, 10, 10), start (-5, 5), end (5, 5). The codes are LEFT and
            // INSIDE, so the start point is clipped on the left edge to (0, 5), which is INSIDE,
            // and the segment is accepted.
            while (true)
            {
                // both x1, y1 = 0000 and x2, y2 = 0000
                if ((startOutCode | endOutCode) == 0)
                {
                    acceptLine = true;
                    // bitwise OR is 0: both points inside window; trivially accept and finish loop
                    break;
                }
                // both x1, y1 and x2, y2 share an outside zone (LEFT, RIGHT, TOP, BOTTOM)
                // both endpoints lie outside same region. No chance to cross the rect. 
                else if ((startOutCode & endOutCode) != 0)
                {
                    break;
                }
                else
                {
                    // Failed both tests, so calculate the line segment to clip
                    // from an outside point to an intersection with clip edge
                    double X = 0.0;
                    // The outside endpoint chosen is the one with the larger code value, so an
                    // INSIDE endpoint (code 0) is never chosen while the other endpoint has a bit
                    // set.
                    double Y = 0.0;

                    // At least one endpoint is outside the clip rectangle; pick it.
                    OutCode outcodeOut = (int)endOutCode > (int)startOutCode ? endOutCode : startOutCode;

                    // Now find the intersection point;
                    // use formulas:
                    //   slope = (y1 - y0) / (x1 - x0)
                    //   Y = y0 + slope * (XX - x0), where XX is either LEFT or RIGHT edge
                    //   or
                    //   X = x0 + (1 / slope) * (YY - y0), where YY is either TOP or BOTTOM edge
                    // No need to worry about divide-by-zero because, in each case, the
                    // outcode bit being tested guarantees the denominator is non-zero
                    if ((outcodeOut & OutCode.TOP) == OutCode.TOP)
                    { // point is TOP of clip rectangle
                        X = start.X + (end.X - start.X) * (rect.Top - start.Y) / (end.Y - start.Y);
                        Y = rect.Top;
                    }
                    else if ((outcodeOut & OutCode.BOTTOM) == OutCode.BOTTOM)
                    { // point is BOTTOM of clip rectangle
                        X = start.X + (end.X - start.X) * (rect.Bottom - start.Y) / (end.Y - start.Y);
                        Y = rect.Bottom;
                    }
                    else if ((outcodeOut & OutCode.RIGHT) == OutCode.RIGHT)
                    { // point is RIGHT of clip rectangle
                        Y = start.Y + (end.Y - start.Y) * (rect.Right - start.X) / (end.X - start.X);
                        X = rect.Right;
                    }
                    else if ((outcodeOut & OutCode.LEFT) == OutCode.LEFT)
                    { // point is LEFT of clip rectangle
                        Y = start.Y + (end.Y - start.Y) * (rect.Left - start.X) / (end.X - start.X);
                        X = rect.Left;
                    }

                    // Now we move outside point to intersection point to clip
                    // and get ready for next pass.
                    if (outcodeOut == startOutCode)
                    {
                        // After an endpoint moves onto an edge, its code is recomputed. Because
                        // edges count as inside, the loop ends within a few passes.
                        start.X = X;
                        start.Y = Y;
                        startOutCode = ComputeOutCode(rect, start);
                    }
                    else
                    {
                        end.X = X;
                        end.Y = Y;
                        endOutCode = ComputeOutCode(rect, end);
                    }
                }
            }

            // start and end are Point values, so the clipped endpoints are not passed back to the
            // caller; only the accept result is returned.
            return acceptLine;
        }

        /// <summary>
        /// Scales every edge's distance from origin. Example: (2, 2, 4, 4) about (0, 0) with factor
        /// 0.5 becomes (1, 1, 2, 2). The factor must be positive and the rectangle must not be
        /// Empty.
        /// </summary>
        public static RectC Zoom(RectC rect, Point origin, double factor)
        {
            if (factor <= 0)
            {
                throw new ArgumentException(Properties.Resources.PnDViewPort_Zoom_Zoom_factor_must_be_positive_value, nameof(factor));
            }
            if (rect.IsEmpty)
            {
                throw new InvalidOperationException(Properties.Resources.RectC_Width_RectC_Width_is_set_on_an_RectC_Empty_rectangle);
            }

            var newX = (rect.X - origin.X) * factor;
            var newY = (rect.Y - origin.Y) * factor;

            var newRight = (rect.Right - origin.X) * factor;
            var newTop = (rect.Top - origin.Y) * factor;

            newX += origin.X;
            newY += origin.Y;
            newRight += origin.X;
            newTop += origin.Y;

            // Built from two corners, so the result goes through the normalising constructor.
            return new RectC(new Point(newX, newY), new Point(newRight, newTop));
        }

        public bool Equals(RectC value)
        {
            return Equals(this, value);
        }

        public override bool Equals(Object? obj)
        {
            if (obj is RectC value)
            {
                return Equals(this, value);
            }

            return false;
        }

        /// <summary>
        /// Hashes the same four fields that equality compares, so equal rectangles produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (Left, Bottom, _width, _height).GetHashCode();
        }

        /// <summary>
        /// Because RectC is a struct, these instance methods replace the whole value. Calling them
        /// on a copy, such as one returned by a property getter, changes only that copy.
        /// </summary>
        public void Inflate(Size size)
        {
            this = Inflate(this, size);
        }
        public void Inflate(double width, double height)
        {
           this = Inflate(this, width, height);
        }
        public void Offset(double offsetX, double offsetY)
        {
            this = Offset(this, offsetX, offsetY);
        }
        public void Offset(Vector offsetVector)
        {
            this.Offset(offsetVector.X, offsetVector.Y);
        }
        public void Zoom(Point origin, double factor)
        {
            this = Zoom(this, origin, factor);
        }
        public bool LineClipping(Point start, Point end)
        {
            return LineClipping(this, start, end);
        }

        /// <summary>
        /// Points exactly on an edge get no bit for that edge, so boundary points count as inside.
        /// The X tests and the Y tests are each exclusive, so at most one horizontal bit and one
        /// vertical bit are set.
        /// </summary>
        private static OutCode ComputeOutCode(RectC rect, Point point)
        {
            OutCode code = OutCode.INSIDE;          // initialised as being inside of clip window

            if (point.X < rect.Left)           // to the left of clip window
                code |= OutCode.LEFT;
            else if (point.X > rect.Right)      // to the right of clip window
                code |= OutCode.RIGHT;

            if (point.Y < rect.Bottom)           // below the clip window
                code |= OutCode.BOTTOM;
            else if (point.Y > rect.Top)      // above the clip window
                code |= OutCode.TOP;

            return code;
        }
    }
}
