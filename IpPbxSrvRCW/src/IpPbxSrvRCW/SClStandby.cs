/*
 * Standby-server wrapper kept apart from SClPbx, holding a server name and one native pointer. Its
 * constructor does not call Connect, and its status methods return fixed values.
 */
using System;
using System.Runtime.InteropServices;

namespace IpPbxSrvRCW;

public class SClStandby : IDisposable
{
	protected string m_ServerName;

	protected unsafe IClStandby* m_pCLStandby;

	protected virtual void Connect()
	{
	}

	public virtual void Disconnect()
	{
	}

	public unsafe SClStandby(string Server)
	{
		m_ServerName = Server;
		m_pCLStandby = null;
	}

	public int GetStates(ref TSClKeepAliveStates States)
	{
		// Leaves States untouched and returns a fixed negative status, so a caller has to check
		// for a nonzero result before reading States.
		return -2147467263;
	}

	public int GetServerStateAndType(ref bool bIsActive, ref ushort eType, ref bool bConnected)
	{
		bIsActive = true;
		eType = 0;
		bConnected = true;
		return 0;
	}

	public int SetServerState([MarshalAs(UnmanagedType.U1)] bool bActive)
	{
		return 0;
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
