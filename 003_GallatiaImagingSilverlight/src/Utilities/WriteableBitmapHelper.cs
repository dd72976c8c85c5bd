using System;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public static class WriteableBitmapHelper
    {
        /// <summary>
        /// An opaque image of random pixels: every colour channel is an independent random byte.
        /// </summary>
        public static int[] GetRandomNoiseArray(int width, int height)
        {
            Random random = new Random();
            int[] pixels = new int[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = unchecked((int)0xff000000) | random.Next(0x1000000);
            }
            return pixels;
        }
    }
}
