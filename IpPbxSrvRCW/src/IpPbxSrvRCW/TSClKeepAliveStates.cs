/*
 * Keep-alive status of a server, with peer-server details and an array of per-client states.
 */
namespace IpPbxSrvRCW;

public class TSClKeepAliveStates
{
	public uint m_uTimeoutIntervalMilliSeconds;

	public int m_bIsMss;

	public int[] m_Version;

	public int m_bActive;

	public ushort m_u16Port;

	public int m_bSendKeepAliveMessages;

	public int m_bConnectedToPeerServer;

	public uint m_u32ActiveSince;

	public string m_sRemoteServer;

	public ushort m_u16RemoteServersPort;

	public byte[] m_ServerIpAddress;

	public int m_bPeerServerAuthenticated;

	/// <summary>
	/// This count is a separate field, and nothing here keeps it equal to m_ascList's length.
	/// </summary>
	public uint m_uNumConnectedClients;

	public TSClKeepAliveClientStates[] m_ascList;
}
