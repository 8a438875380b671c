' Stand-in for the Windows Firewall COM interop types (HNetCfg): declarations only, with the
' members that IpPbxConfigUtility calls. Their COM objects cannot be created on this machine.
Imports System.Collections
Imports System.Runtime.InteropServices

Namespace WindowsFirewall

    Public Enum NET_FW_PROFILE_TYPE2_
        NET_FW_PROFILE2_DOMAIN = 1
        NET_FW_PROFILE2_PRIVATE = 2
        NET_FW_PROFILE2_PUBLIC = 4
    End Enum

    Public Enum NET_FW_ACTION_
        NET_FW_ACTION_BLOCK = 0
        NET_FW_ACTION_ALLOW = 1
    End Enum

    Public Enum NET_FW_IP_PROTOCOL_
        NET_FW_IP_PROTOCOL_TCP = 6
        ''' <summary>
        ''' The real enum also has NET_FW_IP_PROTOCOL_ANY = 256, absent here.
        ''' </summary>
        NET_FW_IP_PROTOCOL_UDP = 17
    End Enum

    Public Enum NET_FW_RULE_DIRECTION_
        NET_FW_RULE_DIR_IN = 1
        NET_FW_RULE_DIR_OUT = 2
    End Enum

    Public Enum NET_FW_SCOPE_
        ''' <summary>
        ''' The real enum also has NET_FW_SCOPE_LOCAL_SUBNET = 1 and NET_FW_SCOPE_CUSTOM = 2; this
        ''' stub keeps only the all-addresses value.
        ''' </summary>
        NET_FW_SCOPE_ALL = 0
    End Enum

    <ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")>
    Public Interface INetFwRule
        Property Name As String
        Property ApplicationName As String
        Property Protocol As Integer
        Property LocalPorts As String
        Property RemotePorts As String
        Property LocalAddresses As String
        Property RemoteAddresses As String
        Property Direction As NET_FW_RULE_DIRECTION_
        Property Enabled As Boolean
        Property Grouping As String
        Property Profiles As Integer
        Property Action As NET_FW_ACTION_
    End Interface

    <ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")>
    Public Interface INetFwRules
        Inherits IEnumerable
        ''' <summary>
        ''' The real INetFwRules also exposes Count and Item, absent here.
        ''' </summary>
        Sub Add(rule As INetFwRule)
        Sub Remove(name As String)
    End Interface

    <ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186")>
    Public Interface INetFwPolicy2
        ReadOnly Property CurrentProfileTypes As Integer
        Property DefaultOutboundAction(profileType As NET_FW_PROFILE_TYPE2_) As NET_FW_ACTION_
        ReadOnly Property Rules As INetFwRules
        Sub EnableRuleGroup(profileTypesBitmask As Integer, group As String, enable As Boolean)
    End Interface

    <ComImport, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")>
    Public Interface INetFwAuthorizedApplication
        Property Name As String
        Property ProcessImageFileName As String
        Property Scope As NET_FW_SCOPE_
        Property RemoteAddresses As String
        Property Enabled As Boolean
    End Interface

    <ComImport, Guid("644EFD52-CCF9-486C-97A2-39F352570B30")>
    Public Interface INetFwAuthorizedApplications
        Sub Add(app As INetFwAuthorizedApplication)
    End Interface

    <ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")>
    Public Interface INetFwProfile
        ReadOnly Property AuthorizedApplications As INetFwAuthorizedApplications
    End Interface

    <ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")>
    Public Interface INetFwPolicy
        ReadOnly Property CurrentProfile As INetFwProfile
    End Interface

    <ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")>
    Public Interface INetFwMgr
        ReadOnly Property LocalPolicy As INetFwPolicy
    End Interface

End Namespace
