/*
 * Extended customer record with contact, company and dealer details, all kept as strings, so
 * count-like values such as total employees have to be parsed by the caller.
 */
namespace IpPbxSrvRCW;

public class TSCl6LicenseCustomer
{
	public string m_CompanyName;

	public string m_ContactName;

	public string m_ContactTitel;

	public string m_EmailAddress;

	public string m_StreetAddress;

	public string m_ZIPCode;

	public string m_City;

	public string m_State;

	public string m_CompanyPhone;

	public string m_TotalEmployees;

	public string m_DealerID;

	public string m_DealerCompanyName;

	public string m_DealerContactName;

	public string m_DealerEmailAddress;

	public string m_DealerStreetAddress;

	public string m_DealerZIPCode;

	public string m_DealerCity;

	public string m_DealerState;

	public string m_ResellerPhone;

	public string m_SpamFlag;
}
