/*
 * Reads three application settings once and hands them out as one configuration record through the
 * settings interface.
 */
namespace Beldanix.Cli
{
    using Beldanix.Contracts.Interfaces;
    using Beldanix.Contracts.Models;

    public class AppSettingsCli : IAppSettings
    {
        private readonly string culture;
        private readonly string oemName;
        private readonly string productName;

        /// <summary>
        /// The values are copied from the default settings object here, so changes to those
        /// settings after construction are not seen by this instance.
        /// </summary>
        public AppSettingsCli()
        {
            this.oemName = Beldanix.Cli.Properties.Settings.Default.OEMName;
            this.productName = Beldanix.Cli.Properties.Settings.Default.ProductName;
            this.culture = Beldanix.Cli.Properties.Settings.Default.Culture;
        }

        /// <summary>
        /// Each call builds a new record from the copied fields.
        /// </summary>
        AppSettingsInfo IAppSettings.GetConfiguration()
        {
            return new AppSettingsInfo
            {
                OemName = this.oemName,
                ProductName = this.productName,
                Culture = this.culture
            };
        }
    }
}
