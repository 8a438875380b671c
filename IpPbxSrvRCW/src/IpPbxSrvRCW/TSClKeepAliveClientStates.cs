/*
 * One keep-alive client's state; flags are ints and the IP address is a raw byte array.
 */
namespace IpPbxSrvRCW;

public class TSClKeepAliveClientStates
{
	public ushort m_eClientType;

	public string m_sName;

	public string m_sPrimaryInstance;

	public uint m_uTimeout;

	public int m_bBoundToMss;

	public int m_bBoundToSss;

	public ushort m_u16Port;

	public int m_bActive;

	public int m_bIsAlive;

	public byte[] m_IpAddress;
}
