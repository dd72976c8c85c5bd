/*
 * Gives bitmaps a copy and a thumbnail, both built on the subclass's Create, which must return a
 * bitmap of the requested size with its own Pixels array for the result to be written into.
 */
namespace Gallatia.Imaging.Core
{
    // A bitmap of 0xAARRGGBB pixels, row by row, that filters read and write.
    public abstract class BitmapBase : IBitmap
    {
        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract int[] Pixels { get; }

        public abstract IBitmap Create(int width, int height);

        public IBitmap Clone()
        {
            IBitmap clone = Create(Width, Height);
            // Copies the whole row-major array, so it relies on Create with the same size giving
            // an array at least as long.
            System.Array.Copy(Pixels, 0, clone.Pixels, 0, Pixels.Length);
            return clone;
        }

        public IBitmap CreateThumbnail(int boundingWidth, int boundingHeight)
        {
            var scale = (double)boundingWidth / (double)Width;
            var heightScale = (double)boundingHeight / (double)Height;

            // Takes the smaller scale so both sides fit the box with the aspect ratio kept:
            // 400x200 into 100x100 gives 0.25 and 0.5, so 0.25 and a 100x50 thumbnail.
            if (scale > heightScale)
            {
                scale = heightScale;
            }

            IBitmap thumbnail = Create((int)(Width * scale), (int)(Height * scale));
            BitmapHelper.ResizeNearestNeighbour(this, thumbnail);

            return thumbnail;
        }
    }
}
