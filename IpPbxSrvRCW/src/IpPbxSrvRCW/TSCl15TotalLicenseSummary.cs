/*
 * Holds the same counts as TSCl14TotalLicenseSummary plus one total/result pair for PhoneDCF and
 * one for the connector count; the counts are unsigned and the two flags are int.
 */
namespace IpPbxSrvRCW;

public class TSCl15TotalLicenseSummary
{
	public uint m_EffectiveTotalUsers;

	public uint m_EffectiveTotalChannels;

	public uint m_EffectiveTotalPhone;

	public uint m_EffectiveTotalPhoneDCF;

	public uint m_EffectiveTotalCTI;

	public uint m_EffectiveTotalFaxUser;

	public uint m_EffectiveTotalFaxChannel;

	public uint m_EffectiveTotalTTSChannel;

	public uint m_EffectiveTotalVelvodexMobile;

	public uint m_EffectiveTotalVelvodexPlusVC;

	public uint m_EffectiveTotalVelvodexPlusDATEV;

	public uint m_EffectiveTotalVelvodexPlusVisualGroupsStandard;

	public uint m_EffectiveTotalVelvodexPlusVisualGroupsEnhanced;

	public uint m_EffectiveTotalCTIPlus;

	public uint m_EffectiveTotalMsTeamsConnector;

	public uint m_UserResult;

	public uint m_ChannelResult;

	public uint m_PhoneResult;

	public uint m_PhoneDCFResult;

	public uint m_CTIResult;

	public uint m_FaxUserResult;

	public uint m_FaxChannelResult;

	public uint m_TTSChannelResult;

	public uint m_VelvodexMobileResult;

	public uint m_VelvodexPlusVCResult;

	public uint m_VelvodexPlusDATEVResult;

	public uint m_VelvodexPlusVisualGroupsStandardResult;

	public uint m_VelvodexPlusVisualGroupsEnhancedResult;

	public uint m_CTIPlusResult;

	/// <summary>
	/// The connector result comes after CTIPlusResult, just as its total comes after the CTIPlus
	/// total, so fields in the two groups keep matching by position.
	/// </summary>
	public uint m_MsTeamsConnectorResult;

	/// <summary>
	/// Nothing here ties these flags to the counts above; each one is set on its own.
	/// </summary>
	public int m_bECRLicensesInstalled;

	public int m_bNotesIntegrationLicenseInstalled;
}
