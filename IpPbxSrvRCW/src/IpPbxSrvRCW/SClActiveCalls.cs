/*
 * Connects through the SClPbx base and adds one native pointer for active-call enumeration;
 * disposal tears down this class before the base.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IpPbxSrvRCW;

public class SClActiveCalls : SClPbx
{
	private unsafe ICl7EnumActiveCalls* m_pEnumActiveCalls7;

	public SClActiveCalls(string ServerName)
		: base(ServerName)
	{
	}

	private void Destroy()
	{
	}

	/// <summary>
	/// Destroy is private and not virtual in each class, so this override is the only link between
	/// this class's teardown and the base's.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				Destroy();
			}
			finally
			{
				base.Dispose(disposing: true);
			}
		}
		else
		{
			base.Dispose(disposing: false);
		}
	}
}
