/*
 * Product and installation record in which every field, including dates, version parts and codes,
 * is a string, so a caller has to parse any value it needs as a number or date.
 */
namespace IpPbxSrvRCW;

public class TIpPbxProductInformation3
{
	public string m_sProdName;

	public string m_sProdVersion;

	public string m_sHelpLink;

	public string m_sHelpPhone;

	public string m_sInstallLocation;

	public string m_sInstallSource;

	public string m_sInstallDate;

	public string m_sPublisher;

	public string m_sLocalPackage;

	public string m_sURLInfoAbout;

	public string m_sURLUpdateInfo;

	public string m_sVersionMajor;

	public string m_sVersionMinor;

	public string m_sTransforms;

	public string m_sLanguage;

	public string m_sAssigmentType;

	public string m_sPackageCode;

	public string m_sPatches;
}
