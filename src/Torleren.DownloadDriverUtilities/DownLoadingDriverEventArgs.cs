/*
 * Carries the driver file name or completion message reported by DownloadingDriver.
 */
using System;

namespace Torleren.DownloadDriverUtilities
{
    public class DownLoadingDriverEventArgs : EventArgs
    {
        public string DownloadDriverURL;

        public DownLoadingDriverEventArgs( string downloadDriverURL )
        {
            this.DownloadDriverURL = downloadDriverURL;
        }
    }
}
