namespace Torleren.DownloadDriverUtilities.Resources
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCode( "System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0" )]
    internal class Strings
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Strings()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Advanced )]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ( object.ReferenceEquals( resourceMan, null ) )
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager( "Torleren.DownloadDriverUtilities.Resources.Strings", typeof( Strings ).Assembly );
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Advanced )]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string Cancel
        {
            get { return ResourceManager.GetString( "Cancel", resourceCulture ); }
        }

        internal static string Close
        {
            get { return ResourceManager.GetString( "Close", resourceCulture ); }
        }

        internal static string ConfirmReplace
        {
            get { return ResourceManager.GetString( "ConfirmReplace", resourceCulture ); }
        }

        internal static string DownloadComplete
        {
            get { return ResourceManager.GetString( "DownloadComplete", resourceCulture ); }
        }

        internal static string DownloadError
        {
            get { return ResourceManager.GetString( "DownloadError", resourceCulture ); }
        }

        internal static string Downloading
        {
            get { return ResourceManager.GetString( "Downloading", resourceCulture ); }
        }

        internal static string DownloadPackError
        {
            get { return ResourceManager.GetString( "DownloadPackError", resourceCulture ); }
        }

        internal static string FileExists
        {
            get { return ResourceManager.GetString( "FileExists", resourceCulture ); }
        }

        internal static string FileVersionError
        {
            get { return ResourceManager.GetString( "FileVersionError", resourceCulture ); }
        }

        internal static string FolderContainsFile
        {
            get { return ResourceManager.GetString( "FolderContainsFile", resourceCulture ); }
        }

        internal static string InstallationError
        {
            get { return ResourceManager.GetString( "InstallationError", resourceCulture ); }
        }

        internal static string InstallPathError
        {
            get { return ResourceManager.GetString( "InstallPathError", resourceCulture ); }
        }

        internal static string MainTitle
        {
            get { return ResourceManager.GetString( "MainTitle", resourceCulture ); }
        }

        internal static string Modified
        {
            get { return ResourceManager.GetString( "Modified", resourceCulture ); }
        }

        internal static string No
        {
            get { return ResourceManager.GetString( "No", resourceCulture ); }
        }

        internal static string OpenFolder
        {
            get { return ResourceManager.GetString( "OpenFolder", resourceCulture ); }
        }

        internal static string ReplaceFile
        {
            get { return ResourceManager.GetString( "ReplaceFile", resourceCulture ); }
        }

        internal static string ThisOne
        {
            get { return ResourceManager.GetString( "ThisOne", resourceCulture ); }
        }

        internal static string Yes
        {
            get { return ResourceManager.GetString( "Yes", resourceCulture ); }
        }
    }
}
