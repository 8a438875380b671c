using IpPbx.Cloud.RegistrationApi.Model.Licensing;
using System.Collections.Generic;
using System.Linq;

namespace IpPbx.Cloud.RegistrationApi.Interfaces
{
  /// <summary>
  /// Interface the cloud license service uses to communicate with inhouse server.
  /// </summary>
  public interface ICloudLicenseBroker
  {
    /// <summary>
    /// Initialize the communication with the inhouse serve.
    /// Will also call the InitializeTrustedConnections
    /// </summary>
    /// <param name="licenseDocument">License document from the customer</param>
    /// <exception cref="LicenseException">Thrown in case of error</exception>
    void Initialize(LicenseDocument licenseDocument);

    /// <summary>
    /// Verify tenant configuration and disable configured users that are over
    /// the limit. Configured users may then use other client then VelvodexIt!
    /// </summary>
    /// <exception cref="CloudLicenseException">Thrown in case of error</exception>
    void LimitConfiguration();

    /// <summary>
    /// Get list of configured licenses
    /// </summary>
    /// <returns>List of configured licenses.</returns>
    /// <exception cref="CloudLicenseException">Thrown in case of error</exception>
    List<License> GetLicenseList();

    /// <summary>
    /// Get list of used features.
    /// </summary>
    /// <returns>List of used features.</returns>
    /// <exception cref="CloudLicenseException">Thrown in case of error</exception>
    List<Usage> GetUsageList();

    /// <summary>
    /// Get list of tenant features
    /// </summary>
    /// <returns>List of tenant features.</returns>
    /// <exception cref="CloudLicenseException">Thrown in case of error</exception>
    List<TenantFeature> GetTenantFeatures();
  }
}
