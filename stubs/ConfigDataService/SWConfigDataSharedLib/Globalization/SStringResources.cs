// Stand-in for the keys of the CDS shared library's string resources that the callers here use; the
// configuration tasks name the calling-rights profiles' keys RightsProfile_*.
namespace SWConfigDataSharedLib.Globalization
{
    public enum SStringResources
    {
        None,
        CompanyName,
        IpPbx9,
        IpPbxDomainName,
        default_location,
        InstallDatabase,
        InstallDatabaseChecking,
        InstallDatabaseSchemaCreating,
        InstallDatabaseSchemaInitializing,
        InstallDatabasePermissionsGranting,
        InstallDatabaseSaveConfiguration,
        SetupConfigurationData,
        SetupConfigurationDataFeatureList,
        SetupConfigurationDataAccountingList,
        SetupConfigurationDataStaticRoles,
        SetupConfigurationDataTriggerInitializing,
        SetupConfigurationAdminExSignalRConfig,
        profiles_deny_all_calls_name,
        profiles_deny_all_calls_description,
        profiles_european_destinations_name,
        profiles_european_destinations_description,
        profiles_internal_destinations_name,
        profiles_internal_destinations_description,
        profiles_local_destinations_name,
        profiles_local_destinations_description,
        profiles_national_destinations_name,
        profiles_national_destinations_description,
        profiles_no_call_restrictions_name,
        profiles_no_call_restrictions_description,
        AccessProfileDefaultEntry,
        RightsProfile_NoCalls = profiles_deny_all_calls_name,
        RightsProfile_Description_NoCalls = profiles_deny_all_calls_description,
        RightsProfile_InternalCalls = profiles_internal_destinations_name,
        RightsProfile_Description_InternalCalls = profiles_internal_destinations_description,
        RightsProfile_LocalCalls = profiles_local_destinations_name,
        RightsProfile_Description_LocalCalls = profiles_local_destinations_description,
        RightsProfile_NationalCalls = profiles_national_destinations_name,
        RightsProfile_Description_NationalCalls = profiles_national_destinations_description,
        RightsProfile_EuropeCalls = profiles_european_destinations_name,
        RightsProfile_Description_EuropeCalls = profiles_european_destinations_description,
        RightsProfile_AllCalls = profiles_no_call_restrictions_name,
        RightsProfile_Description_AllCalls = profiles_no_call_restrictions_description
    }

    public enum SMessageResources
    {
        DbReplicationFoundPublish,
        DbReplicationFoundSubscriber
    }
}
