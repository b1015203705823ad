namespace SpindleBA
{
    /// <summary>
    /// Identifies the different states the installation can be in.
    /// </summary>
    public enum InstallationState
    {
        /// <summary>
        /// Starting state; the Detected values record how the bundle compares with what is
        /// installed.
        /// </summary>
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        DetectOlder,
        Applying,
        Applied,
        Failed,
    }
}
