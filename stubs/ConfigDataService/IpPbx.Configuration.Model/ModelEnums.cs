// Stand-in for the CDS model enumerations the callers here use.
using System;

namespace IpPbx.Configuration.Model
{
    public enum AdminProfileClass : short
    {
        Role = 0,
        Profile = 1
    }

    public enum BuildInRoles
    {
        IpPbxAdministrator,
        IpPbxAdminExMgmt
    }

    [Flags]
    public enum ReportEntryType
    {
        Info = 1
    }
}
