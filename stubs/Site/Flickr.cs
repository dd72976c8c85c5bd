// Replacement for Flickr's REST API (api.flickr.com/services/rest/) and its photo hosts (farmN.static.flickr.com), over the photos in photos/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using SkiaSharp;

namespace GallatiaSite
{
    internal static class Flickr
    {
        public const string ApiHost = "api.flickr.com";
        /// <summary>
        /// Results always come four to a page and per_page is never read, unlike Flickr, which
        /// honours per_page and otherwise pages by 100.
        /// </summary>
        const int PerPage = 4;

        class Photo
        {
            public string Id, Secret, Server, Farm, File, Title, Tags, Owner, UserName, RealName, License;
            public DateTime Posted;
            public int Views;
            public string Path { get { return System.IO.Path.Combine(LocalSite.Root, "photos", File); } }
        }

        static readonly string[][] Licenses =
        {
            new[] { "0", "All Rights Reserved", "" },
            new[] { "1", "Attribution-NonCommercial-ShareAlike License", "http://creativecommons.org/licenses/by-nc-sa/2.0/" },
            new[] { "2", "Attribution-NonCommercial License", "http://creativecommons.org/licenses/by-nc/2.0/" },
            new[] { "3", "Attribution-NonCommercial-NoDerivs License", "http://creativecommons.org/licenses/by-nc-nd/2.0/" },
            new[] { "4", "Attribution License", "http://creativecommons.org/licenses/by/2.0/" },
            new[] { "5", "Attribution-ShareAlike License", "http://creativecommons.org/licenses/by-sa/2.0/" },
            new[] { "6", "Attribution-NoDerivs License", "http://creativecommons.org/licenses/by-nd/2.0/" },
            new[] { "7", "No known copyright restrictions", "http://www.flickr.com/commons/usage/" },
            new[] { "8", "United States Government Work", "http://www.usa.gov/copyright.shtml" },
        };

        static readonly List<Photo> Photos = File.ReadAllLines(Path.Combine(LocalSite.Root, "photos", "index.tsv"))
            .Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('\t')).Select(c => new Photo
            {
                Id = c[0], Secret = c[1], Server = c[2], Farm = c[3], File = c[4], Title = c[5], Tags = c[6], Owner = c[7],
                UserName = c[8], RealName = c[9], License = c[10], Posted = DateTime.Parse(c[11], CultureInfo.InvariantCulture),
                Views = int.Parse(c[12]),
            }).ToList();

        public static bool IsPhotoHost(string host)
        {
            return Regex.IsMatch(host, @"^farm\d+\.static\.flickr\.com$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Answers one REST call (the query string after /services/rest/) with Flickr's XML reply.
        /// </summary>
        public static string Rest(string query)
        {
            var args = HttpUtility.ParseQueryString(query);
            // Any non-empty api_key is accepted; Flickr checks the key itself and rejects ones it
            // does not know.
            if (string.IsNullOrEmpty(args["api_key"]))
                return Fail(100, "Invalid API Key (Key not found)");
            Photo photo = Photos.FirstOrDefault(p => p.Id == args["photo_id"]);
            switch (args["method"])
            {
                case "flickr.photos.licenses.getInfo":
                case "flickr.photos.licenses.getinfo":
                    return Ok(new XElement("licenses", Licenses.Select(l =>
                        new XElement("license", new XAttribute("id", l[0]), new XAttribute("name", l[1]), new XAttribute("url", l[2])))));
                case "flickr.photos.search":
                    return Search(args["text"] ?? "", args["license"], args["sort"], int.Parse(args["page"] ?? "1"));
                case "flickr.photos.getInfo":
                    if (photo == null || (args["secret"] != null && args["secret"] != photo.Secret))
                        return Fail(1, "Photo not found");
                    return Ok(new XElement("photo", new XAttribute("id", photo.Id), new XAttribute("secret", photo.Secret),
                        new XAttribute("server", photo.Server), new XAttribute("farm", photo.Farm),
                        new XAttribute("dateuploaded", UnixTime(photo.Posted)), new XAttribute("license", photo.License),
                        new XAttribute("views", photo.Views),
                        new XElement("owner", new XAttribute("nsid", photo.Owner), new XAttribute("username", photo.UserName),
                            new XAttribute("realname", photo.RealName)),
                        new XElement("title", photo.Title),
                        new XElement("dates", new XAttribute("posted", UnixTime(photo.Posted))),
                        new XElement("tags", photo.Tags.Split(' ').Select(t => new XElement("tag", new XAttribute("raw", t), t))),
                        new XElement("urls", new XElement("url", new XAttribute("type", "photopage"),
                            string.Format("http://www.flickr.com/photos/{0}/{1}/", photo.Owner, photo.Id)))));
                case "flickr.photos.getSizes":
                    if (photo == null)
                        return Fail(1, "Photo not found");
                    SKImageInfo info = SKBitmap.DecodeBounds(photo.Path);
                    // Only Thumbnail, Medium, Large and Original are listed, while Flickr also
                    // lists sizes such as Square and Small.
                    var sizes = new List<XElement> { Size(photo, info, "Thumbnail", 100, "_t"), Size(photo, info, "Medium", 500, "") };
                    if (Math.Max(info.Width, info.Height) > 1024)
                        sizes.Add(Size(photo, info, "Large", 1024, "_b"));
                    sizes.Add(Size(photo, info, "Original", 0, "_o"));
                    return Ok(new XElement("sizes", sizes));
                default:
                    return Fail(112, string.Format("Method \"{0}\" not found", args["method"]));
            }
        }

        static string Search(string text, string license, string sort, int page)
        {
            // Every word of the text must appear in the title or the tags; relevance ranks title hits above tag hits.
            string[] words = text.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string[] licenses = string.IsNullOrEmpty(license) ? null : license.Split(',');
            var found = Photos.Where(p => words.All(w => (p.Title + " " + p.Tags).ToLowerInvariant().Contains(w))
                && (licenses == null || licenses.Contains(p.License)));
            // Without one of these two sort values the photos are ranked by a local relevance
            // score, each title word counting 2 and each exact tag 1, with views breaking ties;
            // Flickr's own default order is date-posted-desc.
            if (sort == "date-posted-desc")
                found = found.OrderByDescending(p => p.Posted);
            else if (sort == "interestingness-desc")
                found = found.OrderByDescending(p => p.Views);
            else
                found = found.OrderByDescending(p => words.Count(w => p.Title.ToLowerInvariant().Contains(w)) * 2
                    + words.Count(w => p.Tags.ToLowerInvariant().Split(' ').Contains(w))).ThenByDescending(p => p.Views);
            List<Photo> list = found.ToList();
            return Ok(new XElement("photos", new XAttribute("page", page), new XAttribute("pages", (list.Count + PerPage - 1) / PerPage),
                new XAttribute("perpage", PerPage), new XAttribute("total", list.Count),
                list.Skip((page - 1) * PerPage).Take(PerPage).Select(p => new XElement("photo", new XAttribute("id", p.Id),
                    new XAttribute("owner", p.Owner), new XAttribute("secret", p.Secret), new XAttribute("server", p.Server),
                    new XAttribute("farm", p.Farm), new XAttribute("title", p.Title), new XAttribute("ispublic", 1),
                    new XAttribute("isfriend", 0), new XAttribute("isfamily", 0)))));
        }

        /// <summary>
        /// One size entry; longSide 0 is the original, and no size is larger than the original.
        /// </summary>
        static XElement Size(Photo photo, SKImageInfo info, string label, int longSide, string suffix)
        {
            SKSizeI size = Scaled(info, longSide);
            return new XElement("size", new XAttribute("label", label), new XAttribute("width", size.Width), new XAttribute("height", size.Height),
                new XAttribute("source", string.Format("http://farm{0}.static.flickr.com/{1}/{2}_{3}{4}.jpg", photo.Farm, photo.Server, photo.Id, photo.Secret, suffix)));
        }

        static SKSizeI Scaled(SKImageInfo info, int longSide)
        {
            double scale = longSide == 0 ? 1 : Math.Min(1, longSide / (double)Math.Max(info.Width, info.Height));
            return new SKSizeI((int)Math.Round(info.Width * scale), (int)Math.Round(info.Height * scale));
        }

        /// <summary>
        /// The JPEG bytes for a photo host path /{server}/{id}_{secret}[_t|_b|_o].jpg, or null when there is no such photo.
        /// </summary>
        public static byte[] Image(string path)
        {
            Match m = Regex.Match(path, @"^/(\w+)/(\d+)_(\w+?)(_[tbo])?\.jpg$");
            Photo photo = Photos.FirstOrDefault(p => m.Success && p.Server == m.Groups[1].Value && p.Id == m.Groups[2].Value && p.Secret == m.Groups[3].Value);
            if (photo == null)
                return null;
            string suffix = m.Groups[4].Value;
            using (SKBitmap original = SKBitmap.Decode(photo.Path))
            {
                SKSizeI size = Scaled(original.Info, suffix == "_t" ? 100 : suffix == "_b" ? 1024 : suffix == "_o" ? 0 : 500);
                if (size.Width == original.Width)
                    return File.ReadAllBytes(photo.Path);
                using (SKBitmap scaled = original.Resize(new SKImageInfo(size.Width, size.Height), new SKSamplingOptions(SKCubicResampler.Mitchell)))
                using (SKData data = scaled.Encode(SKEncodedImageFormat.Jpeg, 85))
                    return data.ToArray();
            }
        }

        static long UnixTime(DateTime date)
        {
            return new DateTimeOffset(date, TimeSpan.Zero).ToUnixTimeSeconds();
        }

        static string Ok(XElement content)
        {
            return Reply(new XElement("rsp", new XAttribute("stat", "ok"), content));
        }

        static string Fail(int code, string message)
        {
            return Reply(new XElement("rsp", new XAttribute("stat", "fail"), new XElement("err", new XAttribute("code", code), new XAttribute("msg", message))));
        }

        static string Reply(XElement rsp)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n" + rsp + "\n";
        }
    }
}
