namespace lanbenia.pnds.model.enums;

/// <summary>
/// The fixed palette of oscilloscope trace colours. Each value is a packed 0xAARRGGBB colour, and
/// each name is "Color" followed by its place in the palette.
/// </summary>
public enum OscilloscopeColor : uint
{
    Color1 = 0xFFE00000,
    Color2 = 0xFF0050E0,
    Color3 = 0xFF00A000,
    Color4 = 0xFFE08000,
    Color5 = 0xFF9000C0,
    Color6 = 0xFF00B0B0,
    Color7 = 0xFFC00080,
    Color8 = 0xFF808000,
    Color9 = 0xFF804000,
    Color10 = 0xFF606060
}
