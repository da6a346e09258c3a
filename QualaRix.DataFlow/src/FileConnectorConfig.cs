namespace QualaRix.DataFlow
{
    // ====================================================================
    // Config for FileConnector
    // ====================================================================
    public record FileConnectorConfig : ConnectorConfig
    {
        /// <summary>Access type: disk, network share, FTP, SFTP, or .NET Stream.</summary>
        public FileAccessType AccessType { get; init; }

        /// <summary>File path or remote directory path.</summary>
        public string Path { get; init; } = "";

        /// <summary>File pattern to match (e.g. "*.txt", "inventory_*.csv").</summary>
        public string FilePattern { get; init; } = "*";

        /// <summary>For disk: recursively search subdirectories.</summary>
        public bool Recursive { get; init; }

        /// <summary>Delete source file after successful read (used in trigger mode).</summary>
        public bool DeleteAfterRead { get; init; }

        /// <summary>For Write targets: overwrite existing files or append.</summary>
        public bool OverwriteOnWrite { get; init; } = true;

        // --- Network Share specific ---
        public string? NetworkHost { get; init; }
        /// <summary>
        /// Used together with NetworkHost; these members only apply when AccessType selects a
        /// network share and are otherwise left null.
        /// </summary>
        public string? ShareName { get; init; }
        public string? NetworkUsername { get; init; }
        public string? NetworkPassword { get; init; }
        public string? NetworkDomain { get; init; }

        // --- SSH/SFTP specific ---
        public string? SshHost { get; init; }
        /// <summary>
        /// Defaults to the standard SSH port 22, so an unset port still points at an SSH server.
        /// </summary>
        public int SshPort { get; init; } = 22;
        public string? SshUsername { get; init; }
        /// <summary>
        /// Selects which credential below applies, SshPassword or SshPrivateKeyPath; the other may
        /// stay null.
        /// </summary>
        public SshAuthMethod SshAuth { get; init; }
        public string? SshPassword { get; init; }
        public string? SshPrivateKeyPath { get; init; }
    }
}
