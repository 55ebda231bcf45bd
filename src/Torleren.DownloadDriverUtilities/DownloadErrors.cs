namespace Torleren.DownloadDriverUtilities
{
    /// <summary>
    /// Values of DriverDetailsCollection.DownloadError.
    /// </summary>
    public class DownloadErrors
    {
        public const int NO_ERROR = 0;
    }
}
