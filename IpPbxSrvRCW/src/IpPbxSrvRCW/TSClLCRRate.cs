/*
 * One LCR rate entry made of strings and bool flags. WriteToSClRate copies only its three strings
 * into a native rate record as BSTRs.
 */
using System.Runtime.InteropServices;

namespace IpPbxSrvRCW;

public class TSClLCRRate
{
	public uint m_Id;

	public string m_Name;

	public bool m_bEnabled;

	public bool m_bRegistrationRequired;

	public string m_DialCode;

	public bool m_bMobile;

	public bool m_bFax;

	public bool m_bForeignCountries;

	public string m_ProviderName;

	public void WriteToSClRate(__MIDL___MIDL_itf_CLCOMApi_0000_0000_0024 Info)
	{
		// Each StringToBSTR call allocates unmanaged memory that must later be released with
		// Marshal.FreeBSTR; m_Id and the flags are not written.
		Info.szName = Marshal.StringToBSTR(m_Name);
		Info.szDialCode = Marshal.StringToBSTR(m_DialCode);
		Info.szProviderName = Marshal.StringToBSTR(m_ProviderName);
	}
}
