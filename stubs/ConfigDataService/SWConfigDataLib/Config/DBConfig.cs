// Stand-in for the CDS data library's database configuration helper.
using Microsoft.Win32;
using SWConfigDataSharedLib.Config;

namespace SWConfigDataLib.Config
{
    public static class DBConfig
    {
        /// <summary>
        /// Copies connection values that a 32-bit installation left under Wow6432Node into the
        /// 64-bit key where they are missing; true when something was copied.
        /// </summary>
        public static bool MigrateRegistryConfigurationTo64Bit()
        {
            var path32 = SDBConnection.RegistryKeyPath.Replace("Software\\", "Software\\Wow6432Node\\");
            using (var key32 = Registry.LocalMachine.OpenSubKey(path32))
            {
                if (key32 == null)
                {
                    return false;
                }
                var migrated = false;
                using (var key64 = Registry.LocalMachine.CreateSubKey(SDBConnection.RegistryKeyPath))
                {
                    foreach (var name in key32.GetValueNames())
                    {
                        if (key64.GetValue(name) == null)
                        {
                            key64.SetValue(name, key32.GetValue(name), key32.GetValueKind(name));
                            migrated = true;
                        }
                    }
                }
                return migrated;
            }
        }
    }
}
