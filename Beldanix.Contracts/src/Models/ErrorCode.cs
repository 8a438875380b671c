namespace Beldanix.Contracts.Models
{
    /// <summary>
    /// Codes carried by BeldanixError, grouped by service in the regions below; none has an explicit
    /// value, so reordering renumbers later members.
    /// </summary>
    public enum ErrorCode
    {
        #region task scheduler
        RemoveScheduledTaskFailed,
        InstallScheduledTaskFailed,
        #endregion

        #region configuration service
        GetBeldanixConfigFailed,
        IsTrustEstablishedFailed,
        SetServernameModeFailed,
        SetTlsModeFailed,
        SetDnsInfoFailed,
        SetLetsEncryptEmailFailed,
        SetCertificateInfoFailed,
        RemoveBeldanixCertificateInfoFailed,
        RemoveBeldanixConfigurationFailed,
        #endregion

        #region velvodex on dns service
        RegisterDnsFailed,
        UpdateDnsFailed,
        RemoveDnsFailed,
        AddDnsChallengeFailed,
        RemoveDnsChallengeFailed,
        #endregion

        #region certificate service
        InstallCertificateFailed,
        GenerateAndInstallCertificateFailed,
        RenewCertificateFailed,
        RemoveCertificateFailed,
        GetCertificateInfoFromFileFailed,
        SetRemoteConnectorEnableFailed,
        SetRemoteConnectorDisableFailed,
        GenerateCdsSelfSignedCertificatesFailed,
        SetRemoteConnectorAccessFailed,
        RemoteConnectorValidation,
        #endregion

        #region validation service
        /// <summary>
        /// The codes below map BeldanixValidationResult and RemoteConnectorValidationResult outcomes to
        /// errors.
        /// </summary>
        ValidationCommandFailedUnexpectedly,
        ValidationCommandDataNotInitialized,
        ValidationCommandConfigurationNotCompleted,
        ValidationCommandFqdnChanged,
        ValidationCommandCertificateNotInstalled,
        ValidationCommandConfigureRc,
        ValidationCommandConfigureRcLater,
        ValidationCommandRunConfigWizard,
        CertificateExpired,
        CertificateAlmostExpired,
        PrivateKeyNotFound,
        ValidationFailed,
        Unknown,
        /// <summary>
        /// Fqdn codes mirror BeldanixFqdnValidationResult outcomes.
        /// </summary>
        FqdnValidationFailedUnexpectedly,
        FqdnValidationDataNotInitialized,
        FqdnValidationFqdnChanged,
        #endregion

        //windows api
        //certificate file
        InvalidCertificateFile,
    }
}
