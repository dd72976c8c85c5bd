/*
 * Names the four Flickr request kinds that FlickrHelper uses to route completed downloads.
 */
using System.Windows.Threading;
using Gallatia.Imaging.Silverlight;
using System.Net.Browser;

namespace Gallatia
{
  public enum WebCommandType
  {
    Photos,
    LicenseInfo,
    PhotoDetails,
    PhotoSizeInfo
  }
}
