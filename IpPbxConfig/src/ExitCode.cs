namespace IpPbxConfig
{
    /// <summary>
    /// Process exit codes of the configuration tool.
    /// </summary>
    ///
    public enum ExitCode
    {
        Success = 0,
        Exception = 1,
        InvalidArguments = 2,
        NotElevated = 3,
        ValidationFailed = 4,
        ConnectionFailed = 5,
        Cancelled = 6
    }
}
