/*
 * One enabled feature: numeric id, name, GUID as a string and parent id.
 */
namespace IpPbxSrvRCW;

public class TSClEnabledFeature
{
	public uint m_EntryID;

	public string m_FeatureName;

	public string m_GUID;

	public uint m_ParentID;
}
