/*
 * Base wrapper that ties a server name to a set of native PBX interface pointers. The constructor
 * stores the name, clears pointers and connects; Dispose(true) reaches Disconnect through the
 * private Destroy, and derived classes run their own teardown first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IpPbxSrvRCW;

public partial class SClPbx : IDisposable
{
	protected string m_ServerName;

	protected unsafe ICl12PBX* m_pPbx12;

	protected unsafe ICl11PBX* m_pPbx11;

	protected unsafe ICl4PBX* m_pPbx4;

	protected unsafe ICl8PBX* m_pPbx8;

	protected unsafe IClPBX* m_pPbx;

	protected unsafe ICl7PBX* m_pPbx7;

	protected unsafe ICl6PBX* m_pPbx6;

	protected unsafe ICl7FirmwareUpdConfig* m_pFirmwareUpdConfig7;

	public unsafe SClPbx(string Server)
	{
		m_ServerName = Server;
		m_pPbx12 = null;
		m_pPbx4 = null;
		m_pPbx8 = null;
		m_pPbx = null;
		m_pPbx7 = null;
		m_pPbx6 = null;
		// Connect runs last, after the pointers are cleared, and a derived class's constructor
		// body runs only after this call returns.
		Connect();
	}

	private void Destroy()
	{
		Disconnect();
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Destroy();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
