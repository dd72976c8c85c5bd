/*
 * Pixel dimensions of one photo size and the address to fetch it.
 */
namespace Gallatia.Flickr
{
    public class PhotoSizeInfo
    {
        public int Width;
        public int Height;
        public string Url;
    }
}
