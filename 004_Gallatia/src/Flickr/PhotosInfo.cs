/*
 * Holds one page of photo results with the total count, page size and error text.
 */
using System.Collections.Generic;

namespace Gallatia.Flickr
{
    public class PhotosInfo
    {
        public string ErrorMessage;
        public int TotalFound;
        public int PerPageCount = 100;
        public List<PhotoInfo> Photos = new List<PhotoInfo>();
    }
}
