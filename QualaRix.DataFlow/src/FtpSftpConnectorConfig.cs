namespace QualaRix.DataFlow
{
    // ====================================================================
    // Config for FtpSftpConnector
    // ====================================================================
    public record FtpSftpConnectorConfig : ConnectorConfig
    {
        /// <summary>
        /// Empty by default, so a host must always be set before connecting.
        /// </summary>
        public string Host { get; init; } = "";
        /// <summary>
        /// Port 22 matches the UseSftp default of true; switching to FTP keeps 22 unless Port is
        /// also changed.
        /// </summary>
        public int Port { get; init; } = 22;

        /// <summary>True = SFTP (SSH), False = FTP/FTPS.</summary>
        public bool UseSftp { get; init; } = true;
        /// <summary>
        /// Encryption only has meaning for FTP/FTPS, when UseSftp is false.
        /// </summary>
        public FtpEncryptionMode Encryption { get; init; }
        public FtpLogonType LogonType { get; init; }
        public string Username { get; init; } = "";
        public string Password { get; init; } = "";
        public string? PrivateKeyPath { get; init; }

        /// <summary>Remote directory path (e.g. "/upload/data").</summary>
        public string RemotePath { get; init; } = "/";

        /// <summary>File pattern to match (e.g. "*.txt", "inventory_*.csv").</summary>
        public string FilePattern { get; init; } = "*";

        /// <summary>Delete file from remote after successful read (used in trigger mode).</summary>
        public bool DeleteAfterRead { get; init; }
    }
}
