/*
 * Holds one license entry's numeric fields, two dates, an int flag and a friendly name.
 * WriteToSCl4LicenseInfo copies the name into a native info record as a BSTR.
 */
using System;
using System.Runtime.InteropServices;

namespace IpPbxSrvRCW;

public class TSCl4LicenseInfo
{
	public uint m_LicenseId;

	public uint m_ProductID;

	public uint m_OEMID;

	public uint m_VersionNumber;

	public uint m_SerialNumber;

	public uint m_LicenseCount;

	public uint m_Type;

	public uint m_LimitationType;

	public uint m_ExpirationDays;

	public DateTime m_ExpirationDate;

	public DateTime m_ExpiresOnDate;

	/// <summary>
	/// Kept as int, not bool, so the native side can use any 32-bit value.
	/// </summary>
	public int m_bEvaluation;

	public string m_FriendlyName;

	public unsafe void WriteToSCl4LicenseInfo(__MIDL___MIDL_itf_ClCOMApiCommon_0000_0000_0057 Info)
	{
		_ = m_ExpirationDate.Year;
		_ = m_ExpirationDate.Month;
		_ = m_ExpirationDate.Day;
		_ = m_ExpirationDate.Hour;
		_ = m_ExpirationDate.Minute;
		_ = m_ExpirationDate.Second;
		_ = m_ExpiresOnDate.Year;
		_ = m_ExpiresOnDate.Month;
		_ = m_ExpiresOnDate.Day;
		_ = m_ExpiresOnDate.Hour;
		_ = m_ExpiresOnDate.Minute;
		_ = m_ExpiresOnDate.Second;
		// StringToBSTR allocates unmanaged memory that stays allocated until Marshal.FreeBSTR is
		// called, so whoever finally holds szFriendlyName owns that free.
		Info.szFriendlyName = (nint)(void*)Marshal.StringToBSTR(m_FriendlyName);
	}
}
