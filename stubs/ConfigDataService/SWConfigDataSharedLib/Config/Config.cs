// Stand-in for the CDS shared library's service configuration calls: the CDS service of the
// stand-in is its store, which answers whenever it can be read.
using SWConfigDataLib.Datamanager;

namespace SWConfigDataSharedLib.Config
{
    public static class Config
    {
        /// <summary>
        /// Whether the CDS runs in setup mode: the global config item CDS/Setup/SetupModus.
        /// </summary>
        public static bool GetSetupModusEnabled(string ipAddress, ushort tcpPort)
        {
            var value = new DMGlobalConfig(null).ReadGlobalConfigItem("CDS", "Setup", "SetupModus");
            return value != null && System.Convert.ToInt32(value) != 0;
        }
    }
}
