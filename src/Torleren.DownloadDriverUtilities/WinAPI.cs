/*
 * User32 imports for showing and focusing a window by handle; SW_SHOWNORMAL is a show command
 * value for ShowWindowAsync.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace Torleren.DownloadDriverUtilities
{
    /// <summary>
    /// Native window functions.
    /// </summary>
    public class WinAPI
    {
        public const int SW_SHOWNORMAL = 1;
        [DllImport( "User32.dll" )]
        public static extern bool ShowWindowAsync( IntPtr hWnd, int cmdShow );
        [DllImport( "User32.dll" )]
        public static extern bool SetForegroundWindow( IntPtr hWnd );
    }
}
