/*
 * A callout's shape (the low byte, StyleMask) and, for speech bubbles, the corner the tail points to.
 */
using System;

namespace Gallatia.Imaging.Silverlight
{
    [Flags]
    public enum CalloutStyle
    {
        PlainText = 0,
        Rectangle = 1,
        RoundedRectangle = 2,
        Seal = 3,
        SaleStar = 4,
        Speech = 5,
        SpeechThought = 6,
        SpeechFuzzy = 7,
        SpeechAnnounce = 8,
        Oval = 9,
        StyleMask = 0xFF,
        TopLeft = 0x100,
        TopRight = 0x200,
        BottomLeft = 0x400,
        BottomRight = 0x800
    }
}
