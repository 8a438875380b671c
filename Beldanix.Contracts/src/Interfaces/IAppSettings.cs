/*
 * Supplies the application's OemName, ProductName and Culture through one synchronous call.
 */
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IAppSettings
    {
        AppSettingsInfo GetConfiguration();
    }
}
