/*
 * Holds an image as a flat int array of width times height pixels and builds new bitmaps from it:
 * blank ones, full copies, and thumbnails filled by BitmapHelper.ResizeNearestNeighbour.
 */
namespace Gallatia.Imaging
{
    public class GenericBitmap : IBitmap
    {
        private int[] _pixels;
        private int _width;
        private int _height;

        public GenericBitmap(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new int[width * height];
        }

        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
        public int[] Pixels { get { return _pixels; } }

        public virtual IBitmap Create(int width, int height)
        {
            return new GenericBitmap(width, height);
        }

        public virtual IBitmap Clone()
        {
            var clone = new GenericBitmap(_width, _height);
            // Copies the values into the clone's own array, so later pixel changes to either
            // bitmap leave the other alone.
            System.Array.Copy(_pixels, 0, clone._pixels, 0, _pixels.Length);
            return clone;
        }

        public virtual IBitmap CreateThumbnail(int boundingWidth, int boundingHeight)
        {
            var scale = (double)boundingWidth / (double)_width;
            var heightScale = (double)boundingHeight / (double)_height;

            // Keeps the smaller scale so both bounds are met with the aspect ratio kept; 200x100
            // into 50x50 gives 0.25 against 0.5, so 50x25.
            if (scale > heightScale)
            {
                scale = heightScale;
            }

            // The int casts truncate, so fractional sizes round down.
            var thumbnail = new GenericBitmap((int)(_width * scale), (int)(_height * scale));
            BitmapHelper.ResizeNearestNeighbour(this, thumbnail);

            return thumbnail;
        }
    }
}
