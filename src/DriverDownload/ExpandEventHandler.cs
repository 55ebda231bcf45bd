/*
 * Signature of BannerUserControl.Expanded, which reports the old and new height.
 */
namespace DriverDownload
{
    public delegate void ExpandEventHandler(object sender, ExpandEventArgs e);
}
