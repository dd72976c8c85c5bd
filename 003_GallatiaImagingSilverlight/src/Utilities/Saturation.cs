namespace Gallatia.Imaging.Silverlight.Utilities
{
    public static class Saturation
    {
        /// <summary>
        /// Writes each pixel's luma (0..255, no alpha) into dest, so it sits in the blue channel.
        /// </summary>
        public static void DesaturateInBlueChannel(int[] source, int[] dest)
        {
            for (int i = 0; i < source.Length; i++)
            {
                int c = source[i];
                dest[i] = (((c >> 16) & 255) * 6966 + ((c >> 8) & 255) * 23436 + (c & 255) * 2366) >> 15;
            }
        }
    }
}
