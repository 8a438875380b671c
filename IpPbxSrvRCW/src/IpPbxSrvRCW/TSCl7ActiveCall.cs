/*
 * One active call: both parties' numbers, names and devices, status, charges as text, start time
 * and duration.
 */
using System;

namespace IpPbxSrvRCW;

public class TSCl7ActiveCall
{
	public uint m_validEntries;

	public string m_OriginationNumber;

	public string m_DestinationNumber;

	public string m_OriginationName;

	public string m_DestinationName;

	public string m_OriginationDeviceName;

	public string m_DestinationDeviceName;

	public uint m_CallStatus;

	public string m_Charges;

	public DateTime m_Start;

	/// <summary>
	/// Duration is stored apart from Start; nothing here derives one from the other.
	/// </summary>
	public TimeSpan m_Duration;

	public string m_ProjectNumber;

	public string m_CalledNumber;

	public string m_CalledName;

	public uint m_CallID;
}
