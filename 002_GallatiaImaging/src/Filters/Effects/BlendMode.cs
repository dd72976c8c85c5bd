namespace Gallatia.Imaging.Filters.Effects
{
    // Overlay blend modes, stored as numbers (0..9) in filter presets; other numbers reflect.
    public enum BlendMode
    {
        Multiply = 1,
        Add = 2,
        Blend = 3,
        Screen = 4,
        ColorBurn = 5
    }
}
