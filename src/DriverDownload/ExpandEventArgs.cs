/*
 * A banner's height before and after a click; NewHeight minus OldHeight is the change in height.
 */
namespace DriverDownload
{
    using System;

    public class ExpandEventArgs : EventArgs
    {
        public int OldHeight;
        public int NewHeight;

        public ExpandEventArgs(int oldHeight, int newHeight)
        {
            this.OldHeight = oldHeight;
            this.NewHeight = newHeight;
        }
    }
}
