// Stand-in for the CDS shared library's resource manager: the resources themselves cannot be had,
// so a few keys get plain text of this stand-in and every other key is returned as its name.
using System.Collections.Generic;
using System.Globalization;

namespace SWConfigDataSharedLib.Globalization
{
    public static class SResourceManager
    {
        private static readonly Dictionary<SStringResources, string> Texts = new Dictionary<SStringResources, string>
        {
            { SStringResources.CompanyName, "Velvodex" },
            { SStringResources.IpPbx9, "ippbx" },
            { SStringResources.IpPbxDomainName, "Velvodex" },
            { SStringResources.default_location, "Default location" }
        };

        public static string Localize(SStringResources resource)
        {
            return Texts.TryGetValue(resource, out var text) ? text : resource.ToString();
        }

        public static string Localize(SMessageResources resource)
        {
            return resource.ToString();
        }

        public static CultureInfo Culture()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}
