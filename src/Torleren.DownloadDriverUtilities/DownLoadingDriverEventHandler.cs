/*
 * Signature of DownLoadDriver's DownloadingDriver event, taking DownLoadingDriverEventArgs.
 */
namespace Torleren.DownloadDriverUtilities
{
    public delegate void DownLoadingDriverEventHandler( object sender, DownLoadingDriverEventArgs e );
}
