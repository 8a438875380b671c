// Native licence and LCR rate records of the PBX server's COM API, with the fields that
// TSCl4LicenseInfo and TSClLCRRate write.

public struct __MIDL___MIDL_itf_ClCOMApiCommon_0000_0000_0057
{
	public nint szFriendlyName;
}

public struct __MIDL___MIDL_itf_CLCOMApi_0000_0000_0024
{
	public nint szName;

	public nint szDialCode;

	public nint szProviderName;
}
