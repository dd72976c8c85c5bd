using System.Runtime.InteropServices;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    /// <summary>
    /// Overlays a float and an int so ImageMath.SqrtFast can work on the float's bits.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FloatIntUnion
    {
        [FieldOffset(0)]
        public float f;

        [FieldOffset(0)]
        public int bits;
    }
}
