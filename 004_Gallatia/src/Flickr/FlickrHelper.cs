/*
 * Wraps Flickr REST calls for photo search, license lists, photo details and photo sizes on top of
 * the shared WebClientQueue. Each Get...Async method only builds a request URL and queues it,
 * tagged with this instance and a WebCommandType, so no result is returned directly. When a queued
 * download finishes, WebClientQueue_Completed picks out this instance's items and reports a
 * cancellation or a failure. Otherwise it parses the XML response with the matching Parse method
 * and raises the matching event. The license list is kept in a static cache shared by all
 * instances, so later requests are answered at once without a download.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Xml;
using System.IO;
using Gallatia.Imaging.Silverlight;

namespace Gallatia.Flickr
{
  public class FlickrHelper
  {
    public delegate void ListAvailableHandler(PhotosInfo info);
    public event ListAvailableHandler ListAvailable;

    public delegate void LicensesAvailableHandler(LicensesInfo info);
    public event LicensesAvailableHandler LicensesAvailable;

    /// <summary>
    /// Raised when the download itself failed, as distinct from Flickr replying with an err
    /// element, which arrives through the normal result events with ErrorMessage set.
    /// </summary>
    public delegate void ErrorHandler(WebWorkItem item);
    public event ErrorHandler Error;

    public delegate void CancelledHandler(WebWorkItem item);
    public event CancelledHandler Cancelled;

    public delegate void SizeAvailableHandler(PhotoSizesInfo info);
    public event SizeAvailableHandler SizeAvailable;

    public delegate void PhotoDetailAvailableHandler(PhotoDetails details);
    public event PhotoDetailAvailableHandler PhotoDetailAvailable;

    const string API_KEY = "YOUR_FLICKR_API_KEY";

    /// <summary>
    /// Holds the last license list fetched without error, shared by all instances; null means it
    /// still has to be downloaded.
    /// </summary>
    public static LicensesInfo _licensesInfo;
    
    public FlickrHelper()
    {
      // The queue's Completed event is static and fires for every request in the app, so every
      // helper hears every completion and must filter by Initiator.
      WebClientQueue.Completed += new WebClientQueue.CompletedHandler(WebClientQueue_Completed);
    }

    void WebClientQueue_Completed(WebWorkItem item)
    {
      if (item.Initiator != this)
        return;

      // A missing result counts as a cancellation, and this check comes first because the Error
      // check below reads item.Result.
      if (item.Result == null || item.Result.Cancelled)
      {
        if (Cancelled != null)
          Cancelled(item);

        return;
      }

      if (item.Result.Error != null)
      {
        if (Error != null)
          Error(item);

        return;
      }

      // Process the results
      if (item.WebCommand == WebCommandType.Photos && ListAvailable != null)
      {
        ListAvailable(ParsePhotoList(item.Result.Result));
        return;
      }

      if (item.WebCommand == WebCommandType.LicenseInfo && LicensesAvailable != null)
      {
        // Only an error-free list is cached, so a failed fetch leaves the cache null and the next
        // GetLicensesAsync downloads again; subscribers get the parsed info either way.
        var info = ParseLicenseList(item.Result.Result);
        if (info.ErrorMessage != null)
          _licensesInfo = null;
        else
          _licensesInfo = info;
        LicensesAvailable(info);
        return;
      }

      if (item.WebCommand == WebCommandType.PhotoDetails && PhotoDetailAvailable != null)
      {
        PhotoDetailAvailable(ParsePhotoDetails(item.Result.Result));
        return;
      }

      if (item.WebCommand == WebCommandType.PhotoSizeInfo && SizeAvailable != null)
      {
        SizeAvailable(ParsePhotoSizes(item.Result.Result));
      }
    }

    public void GetPhotoSizesAsync(string id)
    {
      WebClientQueue.Add(this,
        String.Format("http://api.flickr.com/services/rest/?method=flickr.photos.getSizes&api_key={0}&photo_id={1}",
          API_KEY, id), WebCommandType.PhotoSizeInfo, id);
    }

    public void GetPhotoDetailsAsync(string id, string secret)
    {
      WebClientQueue.Add(this,
        String.Format("http://api.flickr.com/services/rest/?method=flickr.photos.getInfo&api_key={0}&photo_id={1}&secret={2}",
          API_KEY, id, secret), WebCommandType.PhotoDetails);
    }

    public WebWorkItem GetPhotosAsync (string sortOrder, string searchTerm, string licenseFilter, int pageNumber)
    {
      // The free text is URL-encoded so spaces or ampersands in it cannot split the query string;
      // a null or empty term is formatted as an empty text parameter.
      if (!string.IsNullOrEmpty(searchTerm))
        searchTerm = HttpUtility.UrlEncode(searchTerm);
      string searchUrl;

      // The license parameter is appended only when a filter is given, and the filter is
      // URL-encoded as well so its characters survive in the query.
      if (string.IsNullOrEmpty(licenseFilter))
        searchUrl = String.Format("http://api.flickr.com/services/rest/?method=flickr.photos.search&api_key={0}&sort={1}&page={2}&text={3}",
          API_KEY, sortOrder, pageNumber, searchTerm);
      else
        searchUrl = String.Format("http://api.flickr.com/services/rest/?method=flickr.photos.search&api_key={0}&sort={1}&page={2}&text={3}&license={4}",
          API_KEY, sortOrder, pageNumber, searchTerm, HttpUtility.UrlEncode(licenseFilter));
      return WebClientQueue.Add (this, searchUrl, WebCommandType.Photos);
    }

    public void GetLicensesAsync()
    {
      // Answers from the cache synchronously, raising LicensesAvailable before this call returns.
      if (_licensesInfo != null)
      {
        if (LicensesAvailable != null)
          LicensesAvailable(_licensesInfo);
        return;
      }
      // The license list is immutable, so it is only fetched once
      WebClientQueue.Add(
        this,
        String.Format("http://api.flickr.com/services/rest/?method=flickr.photos.licenses.getinfo&api_key={0}",
          API_KEY), WebCommandType.LicenseInfo);
    }

    /// <summary>
    /// Reads the response forward with XmlReader, adding one LicenseInfo per license element built
    /// from its id, name and url attributes.
    /// </summary>
    static LicensesInfo ParseLicenseList (string xml)
    {
      LicensesInfo info = new LicensesInfo();

      XmlReader reader = XmlReader.Create (new StringReader (xml));
      while (reader.Read ())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "license")
          {
            LicenseInfo license = new LicenseInfo();
            license.Id = reader.GetAttribute("id");
            license.Name = reader.GetAttribute("name");
            license.Url = reader.GetAttribute("url");
            info.Licenses.Add(license);
          }
          else if (reader.Name == "err")
          {
            // An err element ends parsing at once; licenses read before it stay in the list, but
            // the completion handler treats the whole result as failed and does not cache it.
            info.ErrorMessage = reader.GetAttribute("msg");
            return info;
          }
        }
      }
      return info;
    }

    /// <summary>
    /// Collects one PhotoInfo per photo element from its attributes, while the enclosing photos
    /// element supplies the total match count and the page size.
    /// </summary>
    static PhotosInfo ParsePhotoList(string xml)
    {
      PhotosInfo info = new PhotosInfo();

      XmlReader reader = XmlReader.Create(new StringReader(xml));
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "photo")
          {
            PhotoInfo p = new PhotoInfo();
            p.Farm = reader.GetAttribute("farm");
            p.Id = reader.GetAttribute("id");
            p.Owner = reader.GetAttribute("owner");
            p.Secret = reader.GetAttribute("secret");
            p.Server = reader.GetAttribute("server");
            p.Title = reader.GetAttribute("title");

            info.Photos.Add(p);
          }
          else if (reader.Name == "photos")
          {
            ParseExtensions.Int32TryParse(reader.GetAttribute("total"), out info.TotalFound);
            ParseExtensions.Int32TryParse(reader.GetAttribute("perpage"), out info.PerPageCount);
          }
          else if (reader.Name == "err")
          {
            info.ErrorMessage = reader.GetAttribute("msg");
            return info;
          }
        }
      }
      return info;
    }

    /// <summary>
    /// Picks the photo id, owner names, title text and photo page link out of a getInfo reply,
    /// matching each by element name.
    /// </summary>
    static PhotoDetails ParsePhotoDetails(string xml)
    {
      PhotoDetails info = new PhotoDetails();

      XmlReader reader = XmlReader.Create(new StringReader(xml));
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "photo")
          {
            info.Id = reader.GetAttribute("id");
          }
          else if (reader.Name == "owner")
          {
            info.AuthorAlias = reader.GetAttribute("username");
            info.AuthorRealName = reader.GetAttribute("realname");
          }
          else if (reader.Name == "title")
          {
            info.Title = reader.ReadElementContentAsString();
          }
          else if (reader.Name == "url" && reader.GetAttribute("type") == "photopage")
          {
            // Only the url element whose type is photopage is kept; other url types are ignored.
            info.PhotoPageUrl = reader.ReadElementContentAsString();
          }
          else if (reader.Name == "err")
          {
            info.ErrorMessage = reader.GetAttribute("msg");
            return info;
          }
        }
      }
      return info;
    }

    /// <summary>
    /// Scans every size element and keeps two of them: the first one labeled Large, and the widest
    /// one overall, which is treated as the original.
    /// </summary>
    static PhotoSizesInfo ParsePhotoSizes(string xml)
    {
      PhotoSizesInfo info = new PhotoSizesInfo();
      int maxWidth = 0;

      XmlReader reader = XmlReader.Create(new StringReader(xml));
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "size")
          {
            int width, height;
            // A size whose width or height fails to parse is skipped entirely.
            if (ParseExtensions.Int32TryParse(reader.GetAttribute("width"), out width) &&
              ParseExtensions.Int32TryParse(reader.GetAttribute("height"), out height))
            {
              string label = reader.GetAttribute("label");
              string url = reader.GetAttribute("source");
              // The label match ignores case, and only the first Large entry is used.
              if (!string.IsNullOrEmpty(label) && label.Equals ("Large", StringComparison.CurrentCultureIgnoreCase) &&
                info.LargeSize == null)
              {
                  info.LargeSize = new PhotoSizeInfo ();
                  info.LargeSize.Width = width;
                  info.LargeSize.Height = height;
                  info.LargeSize.Url = url;
              }
              // Strictly greater, so among equal widths the first entry wins. Example: widths 75,
              // 500, 1024 (Large) and 2048 give LargeSize 1024 and OriginalSize 2048.
              if (maxWidth < width)
              {
                maxWidth = width;
                if (info.OriginalSize == null)
                  info.OriginalSize = new PhotoSizeInfo();
                info.OriginalSize.Width = width;
                info.OriginalSize.Height = height;
                info.OriginalSize.Url = url;
              }
            }
          }
          else if (reader.Name == "err")
          {
            info.ErrorMessage = reader.GetAttribute("msg");
            return info;
          }
        }
      }

      // A reply with no err element and no usable size is turned into an error, so callers only
      // need to check ErrorMessage.
      if (info.OriginalSize == null && info.ErrorMessage == null)
        info.ErrorMessage = "No photo size information found";
      // Without a Large entry, LargeSize becomes the same object as OriginalSize, so a change to
      // one shows in the other.
      if (info.OriginalSize != null && info.LargeSize == null)
        info.LargeSize = info.OriginalSize;
      return info;
    }
  }
}
