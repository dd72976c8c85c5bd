/*
 * Holds the identifying fields of one Flickr photo and builds its full-size and thumbnail image
 * URLs from Farm, Server, Id and Secret.
 */
namespace Gallatia.Flickr
{
    public class PhotoInfo
    {
        public string Id { get; set; }
        public string Owner { get; set; }
        public string Secret { get; set; }
        public string Server { get; set; }
        public string Farm { get; set; }
        public string Title { get; set; }

        string _imageUrl;
        public string ImageUrl
        {
            get
            {
                // The URL is built on the first read and cached. Changing Farm, Server, Id or
                // Secret after that does not update it.
                if (_imageUrl == null)
                {
                    _imageUrl = string.Format("http://farm{0}.static.flickr.com/{1}/{2}_{3}.jpg", Farm, Server, Id, Secret);
                }
                return _imageUrl;
            }
        }
        string _thumbnailUrl;
        public string ThumbnailUrl
        {
            get
            {
                if (_thumbnailUrl == null)
                {
                    // Uses the same pattern as ImageUrl with a "_t" suffix, which is Flickr's
                    // thumbnail size.
                    _thumbnailUrl = string.Format("http://farm{0}.static.flickr.com/{1}/{2}_{3}_t.jpg", Farm, Server, Id, Secret);
                }
                return _thumbnailUrl;
            }
        }
    }
}
