/*
 * A plain record of a photo's large and original sizes, or an error message.
 */
namespace Gallatia.Flickr
{
    public class PhotoSizesInfo
    {
        public string ErrorMessage;
        public PhotoSizeInfo LargeSize;
        public PhotoSizeInfo OriginalSize;
    }
}
