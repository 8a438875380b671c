/*
 * Smallest license summary: seven effective totals, seven matching result fields in the same order
 * and one int flag. The later summary classes contain all of these fields.
 */
namespace IpPbxSrvRCW;

public class TSCl9TotalLicenseSummary
{
	public uint m_EffectiveTotalUsers;

	public uint m_EffectiveTotalChannels;

	public uint m_EffectiveTotalPhone;

	public uint m_EffectiveTotalCTI;

	public uint m_EffectiveTotalFaxUser;

	public uint m_EffectiveTotalFaxChannel;

	public uint m_EffectiveTotalTTSChannel;

	public uint m_UserResult;

	public uint m_ChannelResult;

	public uint m_PhoneResult;

	public uint m_CTIResult;

	public uint m_FaxUserResult;

	public uint m_FaxChannelResult;

	public uint m_TTSChannelResult;

	public int m_bECRLicensesInstalled;
}
