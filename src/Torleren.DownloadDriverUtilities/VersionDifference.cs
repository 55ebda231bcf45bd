#region Using directives
using System;
using System.Resources;
#endregion

namespace Torleren.DownloadDriverUtilities
{
    /// <summary>
    /// Predicate about a file's version when compared to status server's driver
    /// list.
    /// </summary>
    public enum VersionDifference
    {
        /// <summary>
        /// Listed first so that an uninitialized value (0) reads as Invalid.
        /// </summary>
        Invalid,
        NotInstalled,
        LocalIsBeta,
        LocalIsLatest,
        RemoteIsLatest
    }
}
