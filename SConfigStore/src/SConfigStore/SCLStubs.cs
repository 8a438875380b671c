/*
 * Declares opaque value types, each sized to 16 bytes and spread over four namespaces, so managed
 * code can hold a value of each type without seeing any of its members. Every struct has the
 * NativeCppClass attribute, sequential layout with an explicit Size of 16, and a single private
 * long. Managed code can create, copy, pass, box or take the address of these values, but there is
 * nothing to read or call on them. No type refers to another, so changing one affects no other
 * declaration here.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SConfigStore
{
    /// <summary>
    /// Size = 16 makes the struct take 16 bytes even though its only field is 8 bytes long, so the
    /// last 8 bytes are unnamed padding. In sequential layout, Size is a minimum: if fields
    /// totalling more than 16 bytes were added, the struct would grow past it, and any code that
    /// depends on it being 16 bytes would see a different size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserIDList
    {
        /// <summary>
        /// Under sequential layout the long sits at offset 0 and gives the struct 8-byte alignment.
        /// It is private, so nothing outside the struct can reach it. A C# long is 8 bytes on every
        /// platform, so neither this field nor the fixed Size changes between 32-bit and 64-bit
        /// processes.
        /// </summary>
        long storage;
    }
    /// <summary>
    /// This struct has the same layout as the one above, but that does not make them
    /// interchangeable. C# treats each struct as its own type, so passing a CMValueItem where a
    /// CMUserIDList is expected fails to compile, and no conversion between them exists.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMValueItem
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMValueList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMValueListCollection
    {
        /// <summary>
        /// No constructor is declared, so default(CMValueListCollection) and new
        /// CMValueListCollection() both produce 16 zero bytes. A field or array element of this
        /// type holds that zeroed value until it is assigned.
        /// </summary>
        long storage;
    }
}
namespace SConfigStore.SAccessProfiles
{
    /// <summary>
    /// The access-profile types repeat the same 16-byte pattern in their own namespace. Code
    /// outside SConfigStore.SAccessProfiles needs a using directive or a fully qualified name to
    /// use them, and the namespace has no effect on layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAccessProfileEntry
    {
        /// <summary>
        /// The struct has no access modifier and is declared directly in a namespace, so it is
        /// internal: only code in this assembly can name it, and so only that code can hand these
        /// values to other code.
        /// </summary>
        long storage;
    }
    /// <summary>
    /// The struct holds no reference fields, so the garbage collector has nothing to trace inside
    /// it. A value on the stack or inside an array stays plain bytes that the runtime never scans
    /// for object references.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAccessProfileEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAccessProfileEnum
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAccessProfileItemEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAccessProfileItemEntryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAccessProfileItemEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAccessProfilePrimaryCollection
    {
        long storage;
    }
}
namespace SConfigStore.SAdmin
{
    /// <summary>
    /// Many names in this namespace come in groups that share a stem, such as the three
    /// CMActiveCall types. Even so, they have no declared relation (no nesting, generics or shared
    /// base), so each group is a set of unrelated structs that happen to be the same size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMActiveCallEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMActiveCallEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMActiveCallPrimaryCollection
    {
        long storage;
    }
    /// <summary>
    /// Assigning a value of this type, or passing it without ref, in or out, copies all 16 bytes.
    /// No user code runs when a copy is made or when it goes out of scope, because C# structs have
    /// neither copy constructors nor finalizers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAdminFacade
    {
        /// <summary>
        /// To share one value instead of copying it, pass it by ref or in, or use a pointer in
        /// unsafe code, where sizeof reports 16 for this type.
        /// </summary>
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAdminProfileEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAdminProfileEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAdminProfilePrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAdminUserEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAdminUserEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAdminUserPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAutomaticRoutingTableAdminViewEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAutomaticRoutingTableAdminViewEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMAutomaticRoutingTableAdminViewPrimaryCollection
    {
        long storage;
    }
    /// <summary>
    /// CMBoardConfig and CMBoardConfigList are the same size, so on the managed side the list type
    /// stores no more than a single config does. Anything a list holds is not reachable through
    /// these 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMBoardConfig
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMBoardConfigList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMBulkAdminResult
    {
        long storage;
    }
    /// <summary>
    /// An array of N of these values has 16 × N bytes of element data. For example, 100
    /// CMBulkAdminResultList values take 1,600 bytes, because 16 is already a multiple of the
    /// 8-byte alignment and no padding is added between elements.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMBulkAdminResultList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMChangeLogEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMChangeLogEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMChangeLogPeriod
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMChangeLogPeriodList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMChangeLogPrimaryCollection
    {
        /// <summary>
        /// A value of this type cannot be used in a lock statement, because lock needs a reference
        /// type and using it there is a compile error. Casting to object first would box a new copy
        /// each time, so two such locks would never block each other.
        /// </summary>
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMClientSettingParameters
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMConnectedSiteEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMConnectedSiteEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMConnectedSitePrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMForwardingParameterList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMForwardingParameters
    {
        /// <summary>
        /// Embedding one of these as a field of another sequential struct adds 16 bytes at an
        /// 8-byte-aligned offset. For example, after an int at offset 0 it starts at offset 8,
        /// leaving 4 padding bytes, and the containing struct grows to 24 bytes.
        /// </summary>
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMGroupAdminView1Entry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMGroupAdminView1EntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMGroupAdminView1PrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMInternalAndExternalNumbersViewEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMInternalAndExternalNumbersViewEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMInternalAndExternalNumbersViewPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMNumberMappingAdminViewEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMNumberMappingAdminViewEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMNumberMappingAdminViewPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMNumberRangeAdminViewEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMNumberRangeAdminViewEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMNumberRangeAdminViewPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMPhoneControllerAddressRangeEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMPhoneControllerAddressRangeEntryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMPhoneControllerAddressRangeEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMPhoneControllerEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMPhoneControllerEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMPhoneControllerPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMPortConfig
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMRecordingCodecEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMRecordingCodecList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMRoutingTableAdminView1Entry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMRoutingTableAdminView1EntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMRoutingTableAdminView1PrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSCLLicensedFeature
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSCLLicensedFeatureList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSCl14TotalLicenseSummary
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSCl4LicenseInfo
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSCl4LicenseInfoList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSCl6LicenseCustomer
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSCl9TotalLicenseSummary
    {
        long storage;
    }
    /// <summary>
    /// Boxing a value, for example by storing it in an object variable or a non-generic collection,
    /// copies its 16 bytes into a new heap object. Later changes to the box and to the original
    /// then stay separate.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSClKeepAliveClientStates
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSClKeepAliveClientStatesList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSClKeepAliveStates
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSIDNTAccountEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSIDNTAccountEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSIDNTAccountPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSMailBoxInfo
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationViewEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationViewEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationViewPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationsAggregatedTypeEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationsAggregatedTypeEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSignalRelationsAggregatedTypePrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSingleBulkAdminResult
    {
        long storage;
    }
    /// <summary>
    /// The Equals inherited from ValueType compares the contents of two values, not where they are
    /// stored. Two separately assigned values with the same contents are therefore equal, and two
    /// copies of the same value always are.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMSslCertificateInfo
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTIpPbxProductInformation3
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTOperatingSystem
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTenantPbxInstanceResellerInfo
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTrunkAdminView1Entry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTrunkAdminView1EntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTrunkAdminView1PrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTrunkGroupAdminView1Entry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTrunkGroupAdminView1EntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMTrunkGroupAdminView1PrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUsedSubstitutionNumberEntry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUsedSubstitutionNumberEntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUsedSubstitutionNumberPrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserAdminView1Entry
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserAdminView1EntrySortableCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserAdminView1PrimaryCollection
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserDevice
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserDeviceList
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserDeviceSmall
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserDeviceSmallList
    {
        long storage;
    }
    /// <summary>
    /// The GetHashCode inherited from ValueType is derived from the contents, so two values that
    /// compare equal give the same hash code and can be used as keys in a dictionary. Copies of one
    /// value behave as the same key.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMUserDeviceSmallMap
    {
        long storage;
    }
}
namespace SConfigStore.SChangeManagement
{
    /// <summary>
    /// This namespace uses the same pattern. Its names pair event-argument types with subscription
    /// types, but as declared here these are unrelated structs, and none of them derives from
    /// EventArgs, since a struct cannot inherit from a class.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMActivatePortLedEventArgs
    {
        /// <summary>
        /// A variable of this type can never be null. As a class field or array element it always
        /// holds 16 bytes, which are zero until assigned, so "no value yet" cannot be told apart
        /// from a zeroed value without a separate flag or Nullable.
        /// </summary>
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMCtiEventArgs
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMCtiSubscription
    {
        long storage;
    }
    /// <summary>
    /// As with every struct here, a readonly field of this type cannot be reassigned after
    /// construction. Because the struct declares no members, no call on such a field can change its
    /// contents either.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMDataCacheSubscription
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMForwardingEventArgs
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMForwardingSubscription
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMGenericCallEventArgs
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMGenericSubscription
    {
        long storage;
    }
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMGlobalConfigEventArgs
    {
        long storage;
    }
    /// <summary>
    /// The SChangeManagement types are internal like the rest, so they can be used only as fields,
    /// locals, parameters or return values inside this assembly, where each one still counts as a
    /// separate, incompatible type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    struct CMGlobalConfigSubscription
    {
        long storage;
    }
}
