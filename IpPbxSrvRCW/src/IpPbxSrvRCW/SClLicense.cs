/*
 * Adds nine native license interface pointers to the SClPbx connection. Dispose(true) runs this
 * class's private Destroy first and then, in a finally block, the base disposal, which disconnects
 * from the server.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IpPbxSrvRCW;

public class SClLicense : SClPbx
{
	private unsafe ICl4EnumLicense* m_pEnumLicense4;

	private unsafe ICl4License* m_pLicense4;

	private unsafe ICl9License* m_pLicense9;

	private unsafe ICl14License* m_pLicense14;

	private unsafe ICl15License* m_pLicense15;

	private unsafe ICl16License* m_pLicense16;

	private unsafe ICl5License* m_pLicense5;

	private unsafe ICl7License* m_pLicense7;

	private unsafe ICl10License* m_pLicense10;

	public SClLicense(string ServerName)
		: base(ServerName)
	{
	}

	private void Destroy()
	{
	}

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
				// The finally block makes the base disconnect run even when this class's Destroy
				// throws.
				base.Dispose(disposing: true);
			}
		}
		else
		{
			base.Dispose(disposing: false);
		}
	}
}
