/*
 * Extends the SClPbx connection with three native LCR interface pointers and disposes its own part
 * before the base class disconnects.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IpPbxSrvRCW;

public class SClLCRRates : SClPbx
{
	private unsafe IClEnumLCR* m_pSClEnumLCR;

	private unsafe IClLCRConfig* m_pSClLCRConfig;

	private unsafe ICl4LCRConfig* m_pSCl4LCRConfig;

	public SClLCRRates(string ServerName)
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
				base.Dispose(disposing: true);
			}
		}
		else
		{
			// With disposing false only the base is called, and the base does nothing in that
			// case.
			base.Dispose(disposing: false);
		}
	}
}
