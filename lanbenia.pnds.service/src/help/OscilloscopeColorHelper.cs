/*
 * Converts OscilloscopeColor enum values into WPF colors by unpacking each value as 32-bit ARGB,
 * and keeps a lazily built palette ordered by the number in each member name. It maps arbitrary
 * colors onto that palette: a color already in the palette maps to itself. Every other color is
 * sorted into one group by its dominant channel, using the nested RGBColors list. It is then given
 * palette entries of the same group in round-robin order, and when that group is empty it takes
 * one from a rotation over the whole palette. The cached palette groups are rewound at the start
 * of each mapping, so the same input yields the same result.
 */
using System.Windows.Media;
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.service.help;

public static class OscilloscopeColorHelper
{
    #region Default oscilloscope color

    /// <summary>
    /// Built by the same conversion as the palette entries, so it equals whichever palette entry
    /// comes from Color1.
    /// </summary>
    private static Color _defaultOscilloscopeColor = OscilloscopeColorToColor(OscilloscopeColor.Color1);

    public static Color DefaultOscilloscopeColor => _defaultOscilloscopeColor;

    #endregion

    #region Fixed oscilloscope colors

    /// <summary>
    /// Filled on first read of OscilloscopeColors and then reused; every caller gets this same list
    /// instance.
    /// </summary>
    private static List<Color>? _oscilloscopeColors = null;

    public static List<Color> OscilloscopeColors
    {
        get
        {
            if (_oscilloscopeColors == null)
            {
                _oscilloscopeColors = new List<Color>();
                List<OscilloscopeColor> colors = Enum.GetValues(typeof(OscilloscopeColor))
                    .Cast<OscilloscopeColor>()
                    .ToList();
                // Sorting numerically rather than by name puts Color2 before Color12.
                colors.Sort(CompareOscilloscopeColors);
                colors.ForEach(v => _oscilloscopeColors.Add(OscilloscopeColorToColor(v)));
            }
            return _oscilloscopeColors;
        }
    }

    #endregion

    #region Public static methods

    public static Color OscilloscopeColorToColor(OscilloscopeColor oscilloscopeColor)
    {
        // Each byte of the value becomes one channel, high to low; for example 0xFF00FF00 gives
        // A=255, R=0, G=255, B=0.
        uint argb = (uint)oscilloscopeColor;
        return Color.FromArgb(
            (byte)((argb >> 24) & 0xFF),
            (byte)((argb >> 16) & 0xFF),
            (byte)((argb >> 8) & 0xFF),
            (byte)((argb >> 0) & 0xFF)
            );
    }

    public static Dictionary<Color, Color> MapColorsToOscilloscopeColor(IEnumerable<Color> colors)
    {
        Dictionary<Color, Color> dict = new Dictionary<Color, Color>();
        List<Color> unmappedColors = new List<Color>();
        List<Color> values = OscilloscopeColors;
        foreach (Color color in colors)
        {
            // A palette color that appears twice in the input makes the second Add throw, because
            // the key already exists.
            if (values.Count(c => c == color) > 0)
            {
                dict.Add(color, values.First(c => c == color));
                continue;
            }
            unmappedColors.Add(color);
        }
        if (unmappedColors.Count > 0)
        {
            // The palette-side groups are built once and afterwards only rewound, so each call
            // starts handing out entries from the first one in sorted order.
            if (_redBasedColors == null)
            {
                _redBasedColors = new RGBColors(2, values);
            }
            else
            {
                _redBasedColors.Reset();
            }
            if (_greenBasedColors == null)
            {
                _greenBasedColors = new RGBColors(1, values);
            }
            else
            {
                _greenBasedColors.Reset();
            }
            if (_blueBasedColors == null)
            {
                _blueBasedColors = new RGBColors(0, values);
            }
            else
            {
                _blueBasedColors.Reset();
            }

            // Each input color lands in exactly one of these groups, and a repeated unmapped color
            // is kept only once, so Add below never sees a duplicate here.
            RGBColors redBasedColors = new RGBColors(2, unmappedColors);
            RGBColors greenBasedColors = new RGBColors(1, unmappedColors);
            RGBColors blueBasedColors = new RGBColors(0, unmappedColors);
            int count = values.Count;
            // The fallback index is shared by all three loops and wraps at the palette size, so
            // fallbacks keep rotating across groups instead of restarting.
            int iValue = -1;
            foreach (Color color in redBasedColors)
            {
                Color mappedColor = default(Color);
                // With red palette entries P1 and P2 and three red input colors, MapColor hands
                // out P1, P2, P1.
                if (!_redBasedColors.MapColor(ref mappedColor, color))
                {
                    if (++iValue == count)
                    {
                        iValue = 0;
                    }
                    mappedColor = values[iValue];
                }
                dict.Add(color, mappedColor);
            }
            foreach (Color color in greenBasedColors)
            {
                Color mappedColor = default(Color);
                if (!_greenBasedColors.MapColor(ref mappedColor, color))
                {
                    if (++iValue == count)
                    {
                        iValue = 0;
                    }
                    mappedColor = values[iValue];
                }
                dict.Add(color, mappedColor);
            }
            foreach (Color color in blueBasedColors)
            {
                Color mappedColor = default(Color);
                if (!_blueBasedColors.MapColor(ref mappedColor, color))
                {
                    if (++iValue == count)
                    {
                        iValue = 0;
                    }
                    mappedColor = values[iValue];
                }
                dict.Add(color, mappedColor);
            }
        }
        return dict;
    }

    #endregion

    #region Private static methods

    private static int CompareOscilloscopeColors(OscilloscopeColor left, OscilloscopeColor right)
    {
        // Skips the first five characters of the member name, so Color1 yields 1; a member whose
        // remainder is not a number makes Convert throw.
        ushort lhs = Convert.ToUInt16(left.ToString().Substring(5));
        ushort rhs = Convert.ToUInt16(right.ToString().Substring(5));
        // Both operands are ushort, so the difference always fits in an int.
        return lhs - rhs;
    }

    #endregion

    #region RGB based colors

    private static RGBColors? _redBasedColors = null;
    private static RGBColors? _greenBasedColors = null;
    private static RGBColors? _blueBasedColors = null;

    /// <summary>
    /// Holds the distinct colors whose dominant channel matches _rgb (0 blue, 1 green, 2 red),
    /// sorted by its own Compare, and hands them out in rotation.
    /// </summary>
    internal class RGBColors : List<Color>, IComparer<Color>
    {
        private readonly byte _rgb;
        private int _index = -1;

        public RGBColors(byte rgb, List<Color> colors)
        {
            _rgb = rgb;
            // Where is evaluated lazily while Add runs, so IndexOf sees colors already added and
            // drops repeats.
            foreach (Color color in colors
                .Where(color => IsRGBColor(color))
                .Where(color => IndexOf(color) < 0))
            {
                Add(color);
            }
            int count = Count;
            if (count > 1)
            {
                Sort(0, count, this);
            }
        }

        public int Compare(Color left, Color right)
        {
            int bl;
            int br;
            int gl;
            int gr;
            int rl;
            int rr;
            switch (_rgb)
            {
                case 0:
                    bl = left.B;
                    br = right.B;
                    gl = left.G;
                    gr = right.G;
                    rl = left.R;
                    rr = right.R;
                    break;
                case 1:
                    bl = left.G;
                    br = right.G;
                    gl = left.B;
                    gr = right.B;
                    rl = left.R;
                    rr = right.R;
                    break;
                case 2:
                    bl = left.R;
                    br = right.R;
                    gl = left.G;
                    gr = right.G;
                    rl = left.B;
                    rr = right.B;
                    break;
                default:
                    return 0;
            }
            // The group's own channel sorts descending, so for red (200,0,0) comes before
            // (100,0,0); the other two channels then sort ascending.
            int result = br - bl;
            if (result != 0) { return result; }
            result = gl - gr;
            if (result != 0) { return result; }
            result = rl - rr;
            return result;
        }

        public bool MapColor(ref Color mappedColor, Color color)
        {
            // Returns false for a color of another group or when this group is empty; the caller
            // then falls back to the shared rotation.
            if (!IsRGBColor(color)) { return false; }
            int count = Count;
            if (count < 1) { return false; }
            // The position persists between calls until Reset sets it back to -1.
            if (++_index == count) { _index = 0; }
            mappedColor = this[_index];
            return true;
        }

        public void Reset() => _index = -1;

        private bool IsRGBColor(Color color)
        {
            byte r = color.R;
            byte g = color.G;
            byte b = color.B;
            bool isRGBColor;
            // Ties go to red first and then to green over blue; gray therefore counts as red, and
            // every color falls in exactly one group.
            switch (_rgb)
            {
                case 0:
                    isRGBColor = b > r && b > g;
                    break;
                case 1:
                    isRGBColor = g > r && g >= b;
                    break;
                case 2:
                    isRGBColor = r >= g && r >= b;
                    break;
                default:
                    isRGBColor = false;
                    break;
            }
            return isRGBColor;
        }
    }

    #endregion
}
