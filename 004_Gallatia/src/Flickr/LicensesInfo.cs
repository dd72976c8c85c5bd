/*
 * Result of a license lookup, holding license entries or an error message.
 */
using System.Collections.Generic;

namespace Gallatia.Flickr
{
    public class LicensesInfo
    {
        public string ErrorMessage;
        public List<LicenseInfo> Licenses = new List<LicenseInfo>();
    }
}
