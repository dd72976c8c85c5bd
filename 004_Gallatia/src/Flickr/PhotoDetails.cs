/*
 * A plain record of a photo's id, title, author names, page address or error message.
 */
namespace Gallatia.Flickr
{
    public class PhotoDetails
    {
        public string ErrorMessage;
        public string Id;
        public string Title;
        public string AuthorAlias;
        public string AuthorRealName;
        public string PhotoPageUrl;
    }
}
