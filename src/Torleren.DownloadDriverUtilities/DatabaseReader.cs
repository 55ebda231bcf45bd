#region Using directives

using System;
using System.Text;
using System.Windows.Forms;
using System.Data.Odbc;
using System.Data;
using System.IO;
using System.Resources;
using System.Reflection;
using Torleren.DownloadDriverUtilities.Resources;
#endregion

namespace Torleren.DownloadDriverUtilities
{
    /// <summary>
    /// This class provides a methodof reading the dbase driver
    /// from the torleren drivers database (.dbf)
    /// </summary>
    public class DatabaseReader
    {
        /// <summary>
        /// Looks up the localized messages used in the exceptions thrown by this class.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager( "Torleren.DownloadDriverUtilities.Resources.Strings", typeof( DatabaseReader ).Assembly );

        private OdbcConnection connection;
        private OdbcDataAdapter adapter;

        // The SQL query to execute when the reader is populated as a DataSet.
        private string query = "SELECT * FROM PROTDIR.Tag";

        private string dataBaseLocation = string.Empty;

        /// <summary>
        /// A constructor that allows the user to set the file location of the
        /// dbase database (.dbf)
        /// </summary>
        /// <param name="dataBaseLocation"></param>
        public DatabaseReader( string dataBaseLocation )
        {
            // The location must be an existing directory, because the dBASE driver treats that
            // folder as the database and each .dbf file in it as a table.
            if ( dataBaseLocation == null )
            {
                throw new ArgumentNullException( "dataBaseLocation" );
            }

            if ( dataBaseLocation.Length == 0 )
            {
                throw new ArgumentException( "dataBaseLocation is empty" );
            }

            if ( !Directory.Exists( dataBaseLocation ) )
            {
                throw new ArgumentException( resourceManager.GetString( "InstallPathError" ) );
            }

            this.dataBaseLocation = dataBaseLocation;
        }


        /// <summary>
        /// This returns the populated dataset from the configured database.
        /// </summary>
        /// <returns></returns>
        public DataSet ReadDataSet()
        {
            // A new connection and adapter are built on every call, so a changed DatabaseLocation
            // takes effect on the next read.
            this.connection = new OdbcConnection( this.connectionString );
            this.adapter = new OdbcDataAdapter();
            this.adapter.SelectCommand = new OdbcCommand( this.query, this.connection );

            DataSet dataSet = new DataSet();
            try
            {
                connection.Open();

                // Fill the dataset with data.
                adapter.Fill( dataSet );
            }
            catch ( Exception e )
            {
                // Every failure is rethrown as a plain Exception prefixed with the localized
                // message, so callers get the original message but not its type.
                throw new Exception( resourceManager.GetString( "InstallationError" ) + "\n" + e.Message );
            }
            finally
            {
                // Runs even when Open fails; closing a connection that never opened does not
                // throw.
                this.connection.Close();
            }

            // Fill puts the rows into a table named "Table" by default.
            return dataSet;
        }

        /// <summary>
        /// Gets to sets the file location of the data base file.
        /// </summary>
        public string DatabaseLocation
        {
            get
            {
                return this.dataBaseLocation;
            }
            set
            {
                // Nothing is checked here; the value is used as it stands the next time
                // ReadDataSet builds its connection string.
                this.dataBaseLocation = value;
            }
        }

        private string connectionString
        {
            get
            {
                return @"Driver={Microsoft dBASE Driver (*.dbf)};DriverID=277;DBQ=" + DatabaseLocation;
            }
        }
    }
}
