// Stand-in for the CDS shared library's local IP address helper: the preferred local address is
// the registry value LocalIpAddress under HKLM\Software\<company>\General\CurrentVersion\Options.
using Microsoft.Win32;
using SWConfigDataSharedLib.Globalization;

namespace SWConfigDataSharedLib.Win32
{
    public static class IpAddressHelper
    {
        public static string GetLocalIpAddressFromRegistry()
        {
            var path = "Software\\" + SResourceManager.Localize(SStringResources.CompanyName) + "\\General\\CurrentVersion\\Options";
            using (var key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key?.GetValue("LocalIpAddress") as string ?? string.Empty;
            }
        }
    }
}
