#region Using directives

using System;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Collections;
using Torleren.DownloadDriverUtilities.Resources;

#endregion

namespace Torleren.DownloadDriverUtilities
{
    /// <summary>
    /// This class is used to control the downloading of
    /// the torleren driver from the site.
    /// </summary>
    public class DownLoadDriver
    {
        private static AppSettingsManager appSettingsManager = AppSettingsManager.GetInstance();
        private DriverDetailsCollection driverDetails;
        private static ResourceManager resourceManager = new ResourceManager( "Torleren.DownloadDriverUtilities.Resources.Strings", typeof( DownLoadDriver ).Assembly );
        public const string DownLoadProgressFileName = "DownLoadProgress.xml";

        /// <summary>
        /// This constant is appended to the download urls
        /// to get round the site beta certification.
        /// </summary>
        public const string AuthenticationString = "?user={0}&pass={1}";

        /// <summary>
        /// This member indicates if the user has cancelled
        /// the download.
        /// </summary>
        public bool DownLoadCancelled;

        /// <summary>
        /// This member indicates if the download has completed.
        /// </summary>
        public bool DownLoadComplete;

        #region Event Handling
        /// <summary>
        /// This event is fired when the back end driver
        /// has completed the download of a driver.
        /// </summary>
        public event System.EventHandler DriverDownloaded;

        /// <summary>
        /// This event is fired if the back end driver asks
        /// the main form to pause while the user does something
        /// like replace a driver file.
        /// </summary>
        public event System.EventHandler DriverDownloadPause;

        /// <summary>
        /// This event is fired when driverdownloadpause asks for
        /// the main form to resume.
        /// </summary>
        public event System.EventHandler DriverDownloadResume;

        /// <summary>
        /// This event is fired when the back end driver
        /// has a new file to download.
        /// </summary>
        public event DownLoadingDriverEventHandler DownloadingDriver;
        #endregion

        /// <summary>
        /// Constructor takes driver details, which it
        /// then downloads.
        /// </summary>
        /// <param name="driverDetails"></param>
        public DownLoadDriver( DriverDetailsCollection driverDetails )
        {
            this.driverDetails = driverDetails;

            //initialise that the load has not been cancelled
            this.DownLoadCancelled = false;
        }

        /// <summary>
        /// This is where download occurs.
        /// </summary>
        public void DownLoadDrivers()
        {
            //the downloadprogress file is created to track the
            //progress of the download.  If the user adted this, the main
            //form would notice that a download has either completed
            //or been cancelled.  THis allows us to delete the file, the
            //dowload has already completed or been cancelled.
            string xmlFile = Path.Combine( Environment.CurrentDirectory, DownLoadProgressFileName );
            if ( File.Exists( xmlFile ) ) { File.Delete( xmlFile ); }

            //get the download location from the manager
            string downLoadLocation = appSettingsManager.GetValue( "DownloadDriverLocation", string.Empty );
            //generate the downloading directory
            if ( !Directory.Exists( downLoadLocation ) ) { Directory.CreateDirectory( downLoadLocation ); }

            try
            {
                //create a serializer for the new driver information.
                XmlSerializer serializer = new XmlSerializer( typeof( DriverDetailsCollection ) );
                //create the filestream for the serializer to write the driver information to.
                FileStream fs = new FileStream( xmlFile, FileMode.Create );
                //do the serialization
                serializer.Serialize( fs, this.driverDetails );
                //close the stream as soon as serialisation is complete
                fs.Close();

                WebClient client = new WebClient();
                //create the current status of the driverdetails so we can save this file
                //to disk
                DriverDetailsCollection currentStatus = new DriverDetailsCollection();
                currentStatus.DownloadDescription = this.driverDetails.DownloadDescription;
                ArrayList notDownloadedList = new ArrayList();
                notDownloadedList.AddRange( this.driverDetails.DriverDetails );
                //loop through the driver details
                foreach ( DriverInformation currentDriver in this.driverDetails.DriverDetails )
                {
                    //make sure the interface has a chance to refresh
                    Application.DoEvents();
                    //if download cancelled then finish loop
                    if ( this.DownLoadCancelled ) { break; }

                    //get just the name of the file to download
                    string fileName = Path.GetFileName( currentDriver.FileName );
                    //fire the event to say the back end driver is busy downloading a file
                    this.onDownloadDriver( new DownLoadingDriverEventArgs( currentDriver.FileName ) );

                    try
                    {
                        //get the site driver url
                        string driverUrl = string.Format( "http://www.drivers-portal.example/forum/attachments/{0}.attach", currentDriver.Reference );
                        //get the download filename
                        string downLoadLocationFileName = Path.Combine( downLoadLocation, fileName );

                        //if the file exists
                        if ( File.Exists( downLoadLocationFileName ) )
                        {
                            //confirm replacement
                            FileReplaceForm fileReplace = new FileReplaceForm( downLoadLocationFileName, currentDriver );
                            //suspend the main form so the replacement form can work properly
                            this.onDriverDownloadPause( new EventArgs() );
                            fileReplace.ShowDialog();
                            //resume the main form
                            this.onDriverDownloadResume( new EventArgs() );

                            if ( fileReplace.DialogResult == DialogResult.Yes )
                            {
                                //download the new file
                                client.DownloadFile( driverUrl, downLoadLocationFileName );
                            }
                        }
                        else
                        {
                            client.DownloadFile( driverUrl, downLoadLocationFileName );
                        }
                    }
                    catch ( System.Threading.ThreadAbortException )
                    {
                        //this means that user has clicked cancel, must only download complete driver
                        this.DownLoadCancelled = true;
                        break;
                    }
                    catch ( Exception e )
                    {
                        //this is a bug with .Net in that if the thread was abort when the download is completed
                        //and it cannot handling the abort exception, it swallows it up and throws a new
                        //exception arond threadabortexception.  We check for this and set cancel.
                        if ( e.InnerException != null && e.InnerException is System.Threading.ThreadAbortException )
                        {
                            this.DownLoadCancelled = true;
                            break;
                        }
                        MessageBox.Show( resourceManager.GetString( "DownloadPackError" ) + "\n" + e.Message,
                            resourceManager.GetString( "MainTitle" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
                        this.DownLoadCancelled = true;
                        throw;
                        
                    }

                    //call the file completed event
                    this.onDriverDownloaded( new EventArgs() );

                    //remove the driver from the list of not downloaded but still needing to be downloaded
                    notDownloadedList.Remove( currentDriver );
                    currentStatus.DriverDetails = (DriverInformation[])notDownloadedList.ToArray( typeof( DriverInformation ) );

                    fs = new FileStream( xmlFile, FileMode.Create );
                    //do the serialization
                    serializer.Serialize( fs, currentStatus );
                    //close the stream as soon as serialisation is complete
                    fs.Close();
                }
            }
            catch
            {
                //any other failure, such as writing the progress file, is no completion either
                this.DownLoadCancelled = true;
                throw;
            }
            finally
            {
                //if download hasnt been cancelled then it must have completed successfully
                if ( !this.DownLoadCancelled )
                {
                    this.onDownloadDriver( new DownLoadingDriverEventArgs( resourceManager.GetString( "DownloadComplete" ) ) );
                    this.DownLoadComplete = true;
                    //delete the file asap, this tells the main form the install has completed
                    File.Delete( xmlFile );
                }
            }
        }

        #region Calling the events
        private void onDownloadDriver( DownLoadingDriverEventArgs e )
        {
            if ( DownloadingDriver != null )
            {
                DownloadingDriver( this, e );
            }
        }

        private void onDriverDownloaded( EventArgs e )
        {
            if ( DriverDownloaded != null )
            {
                DriverDownloaded( this, e );
            }
        }

        private void onDriverDownloadPause( EventArgs e )
        {
            if ( DriverDownloadPause != null )
            {
                DriverDownloadPause( this, e );
            }
        }

        private void onDriverDownloadResume( EventArgs e )
        {
            if ( DriverDownloadResume != null )
            {
                DriverDownloadResume( this, e );
            }
        }
        #endregion
    }
}
