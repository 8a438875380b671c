// Stand-in for the CDS platform data adapter: the Beldanix configuration ("BeldanixConfiguration/
// <profile>"), vendor packages ("VendorPackages"), schema version, login device types, access
// profiles and a few global config items, all in the stand-in's store.
using System;
using System.Collections.Generic;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using IpPbx.Configuration.Model.Info;
using SWConfigData;
using SWConfigDataLib.Datamanager;
using SWConfigDataLib.Factories;
using SWConfigDataSharedLib.Globalization;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class PlatformDataAdatper
    {
        /// <summary>
        /// The profile PutBeldanixConfiguration writes: the PBX server's.
        /// </summary>
        public const string ServerProfile = "IpPbxServer";

        public PlatformDataAdatper()
        {
        }

        public PlatformDataAdatper(string connectionString)
        {
        }

        public BeldanixConfiguration GetBeldanixConfiguration(string profile)
        {
            return Store.Read<BeldanixConfiguration>("BeldanixConfiguration/" + profile);
        }

        public void PutBeldanixConfiguration(BeldanixConfiguration configuration, Action<ChangeInfo> changed)
        {
            Store.Write("BeldanixConfiguration/" + ServerProfile, configuration);
            changed(new ChangeInfo { Table = "BeldanixConfiguration", Key = ServerProfile, Operation = "Put" });
        }

        public List<VendorPackage> GetVendorPackages()
        {
            return StoreList.Read<VendorPackage>(VendorPackage.StoreKey);
        }

        public void SetSchemaVersion(Version version)
        {
            Store.Write("SchemaVersion", version.ToString());
        }

        public void AddDefaultLoginDeviceType(DefaultLoginDeviceType type)
        {
            StoreList.Update<string>("DefaultLoginDeviceTypes", types =>
            {
                if (!types.Contains(type.ToString()))
                {
                    types.Add(type.ToString());
                }
            });
        }

        public void DisableDefaultInitialPasswordExpiration()
        {
            new DMGlobalConfig(null).WriteGlobalConfigItem("CDS", "Login", "InitialPasswordExpiration", 0);
        }

        /// <summary>
        /// Moves a plain SMTP password (Server/Mail/SmtpPassword) into its encrypted item; true when
        /// one was moved.
        /// </summary>
        public bool MigrateSmtpCredentials(EncryptionCertificateProvider provider)
        {
            var config = new DMGlobalConfig(null);
            if (!(config.ReadGlobalConfigItem("Server", "Mail", "SmtpPassword") is string password))
            {
                return false;
            }
            config.WriteGlobalConfigItem("Server", "Mail", "SmtpPasswordEncrypted", provider.Encrypt(password));
            StoreList.Update<GlobalConfigItem>(GlobalConfigItem.StoreKey, items => items.RemoveAll(x => x.Is("Server", "Mail", "SmtpPassword")));
            return true;
        }

        /// <summary>
        /// The ID of the access profile allowing internal calls only, 0 when there is none.
        /// </summary>
        public int GetInternalCallsAccessProfileId()
        {
            var names = new[] { "Internal destinations", SResourceManager.Localize(SStringResources.profiles_internal_destinations_name) };
            return StoreList.Read<AccessProfile>(AccessProfile.StoreKey).Find(x => Array.IndexOf(names, x.Name) >= 0)?.ProfileID ?? 0;
        }
    }
}
