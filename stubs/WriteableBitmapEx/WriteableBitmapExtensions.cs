// Replacement for the WriteableBitmapEx package, which no registry here serves: drawing on a WPF
// WriteableBitmap, with only the members the oscilloscope view calls. Pixels are written straight into
// the back buffer (32-bit pre-multiplied BGRA) while a BitmapContext holds the bitmap locked; lines are
// drawn solid with the given thickness (no smoothing).
using System;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Creates bitmaps in the pixel format the drawing methods expect.
    /// </summary>
    public static class BitmapFactory
    {
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96, PixelFormats.Pbgra32, null);
        }
    }

    /// <summary>
    /// Holds a bitmap locked for drawing; disposing marks it changed and unlocks it. Nested contexts on
    /// one bitmap unlock once, with the outermost.
    /// </summary>
    public sealed class BitmapContext : IDisposable
    {
        private readonly WriteableBitmap bitmap;
        private readonly bool owner;

        internal BitmapContext(WriteableBitmap bitmap)
        {
            this.bitmap = bitmap;
            owner = !WriteableBitmapExtensions.Locked.Contains(bitmap);
            if (owner)
            {
                bitmap.Lock();
                WriteableBitmapExtensions.Locked.Add(bitmap);
            }
        }

        public void Dispose()
        {
            if (owner)
            {
                WriteableBitmapExtensions.Locked.Remove(bitmap);
                bitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));
                bitmap.Unlock();
            }
        }
    }

    public static class WriteableBitmapExtensions
    {
        [ThreadStatic]
        private static System.Collections.Generic.HashSet<WriteableBitmap> locked;

        internal static System.Collections.Generic.HashSet<WriteableBitmap> Locked => locked ??= new System.Collections.Generic.HashSet<WriteableBitmap>();

        public static BitmapContext GetBitmapContext(this WriteableBitmap bitmap) => new BitmapContext(bitmap);

        /// <summary>
        /// Fills the whole bitmap with a colour.
        /// </summary>
        public static void Clear(this WriteableBitmap bitmap, Color color)
        {
            using (bitmap.GetBitmapContext())
            {
                int pixel = ToPixel(color);
                for (int y = 0; y < bitmap.PixelHeight; y++)
                {
                    for (int x = 0; x < bitmap.PixelWidth; x++)
                    {
                        SetPixel(bitmap, x, y, pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line of the given thickness from (x1, y1) to (x2, y2); what lies outside is cut off.
        /// </summary>
        public static void DrawLineAa(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color, int strokeThickness)
        {
            using (bitmap.GetBitmapContext())
            {
                int pixel = ToPixel(color);
                int half = Math.Max(strokeThickness, 1) / 2;
                Walk(x1, y1, x2, y2, (x, y, _) =>
                {
                    for (int dy = -half; dy <= half; dy++)
                    {
                        for (int dx = -half; dx <= half; dx++)
                        {
                            SetPixel(bitmap, x + dx, y + dy, pixel);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Fills the ellipse inside the box from (x1, y1) to (x2, y2).
        /// </summary>
        public static void FillEllipse(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color)
        {
            using (bitmap.GetBitmapContext())
            {
                int pixel = ToPixel(color);
                double cx = (x1 + x2) / 2.0, cy = (y1 + y2) / 2.0;
                double rx = Math.Max(Math.Abs(x2 - x1) / 2.0, 0.5), ry = Math.Max(Math.Abs(y2 - y1) / 2.0, 0.5);
                for (int y = Math.Min(y1, y2); y <= Math.Max(y1, y2); y++)
                {
                    for (int x = Math.Min(x1, x2); x <= Math.Max(x1, x2); x++)
                    {
                        double nx = (x - cx) / rx, ny = (y - cy) / ry;
                        if (nx * nx + ny * ny <= 1)
                        {
                            SetPixel(bitmap, x, y, pixel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a dotted line: dotLength pixels drawn, then dotSpace pixels left out, in turn.
        /// </summary>
        public static void DrawLineDotted(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, int dotSpace, int dotLength, Color color)
        {
            using (bitmap.GetBitmapContext())
            {
                int pixel = ToPixel(color);
                int period = Math.Max(dotSpace + dotLength, 1);
                Walk(x1, y1, x2, y2, (x, y, step) =>
                {
                    if (step % period < dotLength)
                    {
                        SetPixel(bitmap, x, y, pixel);
                    }
                });
            }
        }

        /// <summary>
        /// Visits the points of a line (Bresenham), each with its step number from the start.
        /// </summary>
        private static void Walk(int x1, int y1, int x2, int y2, Action<int, int, int> visit)
        {
            int dx = Math.Abs(x2 - x1), sx = x1 < x2 ? 1 : -1;
            int dy = -Math.Abs(y2 - y1), sy = y1 < y2 ? 1 : -1;
            int error = dx + dy;
            for (int step = 0; ; step++)
            {
                visit(x1, y1, step);
                if (x1 == x2 && y1 == y2)
                {
                    break;
                }
                int twice = 2 * error;
                if (twice >= dy)
                {
                    error += dy;
                    x1 += sx;
                }
                if (twice <= dx)
                {
                    error += dx;
                    y1 += sy;
                }
            }
        }

        private static int ToPixel(Color color)
        {
            int a = color.A;
            return (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
        }

        private static unsafe void SetPixel(WriteableBitmap bitmap, int x, int y, int pixel)
        {
            if (x < 0 || y < 0 || x >= bitmap.PixelWidth || y >= bitmap.PixelHeight)
            {
                return;
            }
            int* row = (int*)(bitmap.BackBuffer + y * bitmap.BackBufferStride);
            row[x] = pixel;
        }
    }
}
