using IpPbx.Cloud.RegistrationApi.Domain;
using IpPbx.Cloud.RegistrationApi.Model.Model.Licensing;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace IpPbx.Cloud.RegistrationApi.Model.Licensing
{
  /// <summary>
  /// Request document. The Request will be encrypted with the public key of the
  /// LicenseServer. Only the LicenseServer can decrypte the Request.
  /// </summary>
  public class UsageDocument : XmlSerializable<UsageDocument>
  {
    /// <summary>
    /// List of uses
    /// </summary>
    public List<Usage> UsageList { get; set; } = new List<Usage>();

    /// <summary>
    /// Deploying system information
    /// </summary>
    public string InstanceId { get; set; }

    /// <summary>
    /// Machine hash of the client
    /// </summary>
    public string MachineHash { get; set; }

    /// <summary>
    /// All additional system properties from the customer
    /// </summary>
    public List<SystemProperty> SystemProperties { get; set; } = new List<SystemProperty>();

    /// <summary>
    /// Number of users in the system
    /// </summary>
    public int NumberConfiguredUsers { get; set; }

    /// <summary>
    /// If true this document will consume new usages on server side
    /// </summary>
    public bool ForAccounting { get; set; }

    /// <summary>
    /// Available enterprise licenses
    /// </summary>
    public List<EnterpriseLicense> EnterpriseLicenses { get; set; }

    /// <summary>
    /// Optional list of enabled enterprise featuers
    /// </summary>
    public List<EnterpriseEnabledFeature> EnterpriseEnabledFeatures { get; set; }

    /// <summary>
    /// Optional serial number of the license server
    /// </summary>
    public string LicenseServerSerial { get; set; }

    /// <summary>
    /// Optional name of the reseller
    /// </summary>
    public string LicenseResellerName { get; set; }

    /// <summary>
    /// Optional name of the customer
    /// </summary>
    public string LicenseCustomerName { get; set; }

    /// <summary>
    /// Optional technical contacts
    /// </summary>
    public List<Contact> TechnicalContacts { get; set; }

    /// <summary>
    /// Lets the generic XmlSerializable base return the concrete UsageDocument instance.
    /// </summary>
    protected override UsageDocument GetThis() => this;

    public static UsageDocument DeserializeFromFile(string fileName)
    {
      return new UsageDocument().InternalDeserializeFromFile(fileName);
    }

    public static UsageDocument DeserializeFromXml(string xmlDoc)
    {
      return new UsageDocument().InternalDeserializeFromXml(xmlDoc);
    }

    /// <summary>
    /// Each loader works through a fresh empty instance, so no state is carried over from an
    /// earlier load.
    /// </summary>
    public static UsageDocument DeserializeFromProtectedXml(string xmlDoc)
    {
      return new UsageDocument().InternalDeserializeFromProtectedXml(xmlDoc);
    }

    public override UsageDocument Clone()
    {
      // MemberwiseClone shares every list and reference with the source; only UsageList is rebuilt
      // below, so edits to the other lists affect both documents.
      var doc = (UsageDocument)MemberwiseClone();
      // Throws if UsageList was set to null.
      doc.UsageList = this.UsageList.Select(x => x.Clone()).ToList();
      return doc;
    }

    public UsageDocumentDto ToDocumentDto()
    {
      var doc = new UsageDocumentDto
      {
        InstanceId = this.InstanceId,
        MachineHash = this.MachineHash,
        ForAccounting = this.ForAccounting,
      };
      // Only the three known usage subtypes are copied; any other Usage subtype in UsageList is
      // dropped from the transfer object.
      doc.FeatureProfileUsageList = this.UsageList.Where(x => x is FeatureProfileUsage).Cast<FeatureProfileUsage>().ToList();
      doc.AddOnFeatureUsageList = this.UsageList.Where(x => x is AddOnUserFeatureUsage).Cast<AddOnUserFeatureUsage>().ToList();
      doc.TenantFeatureUsageList = this.UsageList.Where(x => x is TenantFeatureUsage).Cast<TenantFeatureUsage>().ToList();
      doc.NumberConfiguredUsers = this.NumberConfiguredUsers;
      // A null licence or feature list becomes an empty list here, so ToModel may return empty
      // lists where the source held null.
      doc.EnterpriseLicenses = this.EnterpriseLicenses?.ToList() ?? new List<EnterpriseLicense>();
      doc.EnterpriseEnabledFeatures = this.EnterpriseEnabledFeatures?.ToList() ?? new List<EnterpriseEnabledFeature>();
      doc.LicenseCustomerName = this.LicenseCustomerName;
      doc.LicenseResellerName = this.LicenseResellerName;
      doc.LicenseServerSerial = this.LicenseServerSerial;
      // Contacts and system properties stay null when the source is null, unlike the licence lists
      // above.
      doc.TechnicalContacts = this.TechnicalContacts?.Select(x => new ContactDto
      {
        Email = x.Email,
        Name = x.Name
      }).ToList();
      doc.SystemProperties = this.SystemProperties?.Select(x => new SystemPropertyDto
      {
        Key = x.Key,
        Value = x.Value
      }).ToList();
      return doc;
    }

    public static UsageDocument ToModel(UsageDocumentDto doc)
    {
      var usages = new List<Usage>();
      usages.AddRange(doc.FeatureProfileUsageList);
      usages.AddRange(doc.AddOnFeatureUsageList);
      usages.AddRange(doc.TenantFeatureUsageList);
      // The enterprise licence and feature lists are shared with the DTO, not copied, so later
      // edits on either side show on both.
      var usage = new UsageDocument
      {
        InstanceId = doc.InstanceId,
        MachineHash = doc.MachineHash,
        ForAccounting = doc.ForAccounting,
        UsageList = usages,
        EnterpriseEnabledFeatures = doc.EnterpriseEnabledFeatures,
        EnterpriseLicenses = doc.EnterpriseLicenses,
        NumberConfiguredUsers = doc.NumberConfiguredUsers,
        LicenseCustomerName = doc.LicenseCustomerName,
        LicenseResellerName = doc.LicenseResellerName,
        LicenseServerSerial = doc.LicenseServerSerial,
        TechnicalContacts = doc.TechnicalContacts?.Select(x => new Contact
        {
          Email = x.Email,
          Name = x.Name
        }).ToList(),
        SystemProperties = doc.SystemProperties?.Select(x => new SystemProperty
        {
          Key = x.Key,
          Value = x.Value
        }).ToList()
      };

      return usage;
    }
  }
}
