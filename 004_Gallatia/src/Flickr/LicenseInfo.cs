/*
 * A plain record of three strings: a license's id, name and address.
 */
namespace Gallatia.Flickr
{
    public class LicenseInfo
    {
        public string Id;
        public string Name;
        public string Url;
    }
}
