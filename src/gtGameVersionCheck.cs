using System;

/// <summary>
/// Asks the server which app versions are live and compares the running version with them.
/// </summary>
public class gtGameVersionCheck
{
    public enum VersionStatus
    {
        /// <summary>The server knows no version for this app; the game goes on.</summary>
        NotFound,
        /// <summary>The running version is the live one.</summary>
        UpToDate,
        /// <summary>A newer version is live; this one still works.</summary>
        OutOfDate,
        /// <summary>This version may no longer be played.</summary>
        Unsupported
    }

    /// <summary>
    /// Gets the live version and the running version's status.
    /// </summary>
    public delegate void VersionCheckCallback(string currentVersion, VersionStatus status);

    /// <summary>
    /// Checks appVersion against the server; callback gets the live version and the status.
    /// </summary>
    public void Check(string appVersion, VersionCheckCallback callback)
    {
        throw new NotImplementedException();
    }
}
