/*
 * Customer contact record of seven strings, with no validation or defaults.
 */
namespace IpPbxSrvRCW;

public class TSCl4LicenseCustomer
{
	public string m_CompanyName;

	public string m_ContactName;

	public string m_EmailAddress;

	public string m_StreetAddress;

	public string m_ZIPCode;

	public string m_City;

	public string m_State;
}
