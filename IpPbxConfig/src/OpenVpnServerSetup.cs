namespace IpPbxConfig
{
    /// <summary>
    /// Container for open vpn server settings
    /// </summary>
    ///
    public class OpenVpnServerSetup
    {
        /// <summary>
        /// Gets or sets the public host name or ip address of the vpn server.
        /// </summary>
        ///
        public string PublicHost { get; set; }

        /// <summary>
        /// Gets or sets the public port of the vpn server.
        /// </summary>
        ///
        public int PublicPort { get; set; }

        /// <summary>
        /// Gets or sets the protocol of the vpn server.
        /// </summary>
        ///
        public string Protocol { get; set; }
    }
}
