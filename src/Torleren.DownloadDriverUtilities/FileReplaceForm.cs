/*
 * Modal confirmation dialog that DownLoadDriver shows when a driver file already exists in the
 * download folder. It takes its texts from the shared string resources. It then shows the existing
 * file's size and last write time beside the size and date in the driver record. The Yes and No
 * buttons set DialogResult, which the caller reads after ShowDialog returns; Enter maps to Yes and
 * Escape to No.
 */
#region Using directives

using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Globalization;
using Torleren.DownloadDriverUtilities.Resources;

#endregion

namespace Torleren.DownloadDriverUtilities
{
    /// <summary>
    /// Asks the user whether an existing driver file should be replaced.
    /// </summary>
    public class FileReplaceForm : Form
    {
        private static ResourceManager resourceManager = new ResourceManager( "Torleren.DownloadDriverUtilities.Resources.Strings", typeof( FileReplaceForm ).Assembly );
        private static AppSettingsManager appSettingsManager = AppSettingsManager.GetInstance();

        private PictureBox pictureBox1;
        private Label label2;
        private Label label3;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;
        private Label existingFilelabel;
        private Label replaceFileLabel;

        /// <summary>
        /// Format string filled in populateForm, with {0} as the configured download folder and {1}
        /// as the driver's file name; it can read the static resourceManager because that is set
        /// before instance fields.
        /// </summary>
        private string fileNameMessage = resourceManager.GetString( "FileExists" );
        private string existingFileName;
        private DriverInformation downloadDriverInfo;
        private Label fileNameMessageLabel;
        private Button yesButton;
        private Button noButton;
        private System.ComponentModel.Container components;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="existingFileName"></param>
        /// <param name="driverInfo"></param>
        public FileReplaceForm( string existingFileName, DriverInformation driverInfo )
        {
            // Must run first, because the labels and buttons assigned below are created inside
            // InitializeComponent.
            this.InitializeComponent();

            this.fileNameMessageLabel.Text = resourceManager.GetString( "FolderContainsFile" );
            this.label2.Text = resourceManager.GetString( "ReplaceFile" );
            this.label3.Text = resourceManager.GetString( "ThisOne" );
            this.yesButton.Text = resourceManager.GetString( "Yes" );
            this.noButton.Text = resourceManager.GetString( "No" );
            this.Text = resourceManager.GetString( "ConfirmReplace" );

            this.existingFileName = existingFileName;
            this.downloadDriverInfo = driverInfo;

            // Runs last because it reads existingFileName and downloadDriverInfo, and it replaces
            // the label text set above.
            this.populateForm();
        }



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void populateForm()
        {
            this.fileNameMessageLabel.Text = string.Format( this.fileNameMessage,
                appSettingsManager.GetValue( "DownloadDriverLocation" ), System.IO.Path.GetFileName( this.downloadDriverInfo.FileName ) );
            FileInfo fileInfo = new System.IO.FileInfo( this.existingFileName );
            // Divides by 1000, not 1024, so a 2500-byte file shows as 2.5kb.
            float sizeInKb = (float)fileInfo.Length / 1000;
            // The "f" pattern with invariant culture gives a long date and short time that don't
            // follow the user's regional settings.
            this.existingFilelabel.Text = sizeInKb.ToString() + "kb\n" + resourceManager.GetString( "Modified" ) +
                fileInfo.LastWriteTime.ToString( "f", DateTimeFormatInfo.InvariantInfo );

            // The new driver's size and date are shown as stored in its record, without
            // formatting.
            this.replaceFileLabel.Text = this.downloadDriverInfo.FileSize + "\n" + resourceManager.GetString( "Modified" ) + this.downloadDriverInfo.Date;


        }

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ResourceManager resources = new ResourceManager( typeof( FileReplaceForm ) );
            this.fileNameMessageLabel = new Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.existingFilelabel = new System.Windows.Forms.Label();
            this.replaceFileLabel = new System.Windows.Forms.Label();
            this.yesButton = new Button();
            this.noButton = new Button();
            this.SuspendLayout();
            // 
            // fileNameMessageLabel
            // 
            this.fileNameMessageLabel.Location = new System.Drawing.Point( 48, 16 );
            this.fileNameMessageLabel.Name = "fileNameMessageLabel";
            this.fileNameMessageLabel.Size = new System.Drawing.Size( 360, 40 );
            this.fileNameMessageLabel.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)( resources.GetObject( "pictureBox1.Image" ) ));
            this.pictureBox1.Location = new System.Drawing.Point( 8, 16 );
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size( 32, 40 );
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 48, 56 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 240, 23 );
            this.label2.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point( 48, 136 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 200, 23 );
            this.label3.TabIndex = 3;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)( resources.GetObject( "pictureBox2.Image" ) ));
            this.pictureBox2.Location = new System.Drawing.Point( 66, 88 );
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size( 40, 32 );
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = ((System.Drawing.Image)( resources.GetObject( "pictureBox3.Image" ) ));
            this.pictureBox3.Location = new System.Drawing.Point( 66, 168 );
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size( 40, 32 );
            this.pictureBox3.TabIndex = 5;
            this.pictureBox3.TabStop = false;
            // 
            // existingFilelabel
            // 
            this.existingFilelabel.Location = new System.Drawing.Point( 128, 88 );
            this.existingFilelabel.Name = "existingFilelabel";
            this.existingFilelabel.Size = new System.Drawing.Size( 256, 40 );
            this.existingFilelabel.TabIndex = 6;
            this.existingFilelabel.Text = "label4";
            // 
            // replaceFileLabel
            // 
            this.replaceFileLabel.Location = new System.Drawing.Point( 136, 168 );
            this.replaceFileLabel.Name = "replaceFileLabel";
            this.replaceFileLabel.Size = new System.Drawing.Size( 272, 32 );
            this.replaceFileLabel.TabIndex = 7;
            this.replaceFileLabel.Text = "label5";
            // 
            // yesButton
            // 
            this.yesButton.DialogResult = DialogResult.Yes;
            this.yesButton.Location = new System.Drawing.Point( 248, 216 );
            this.yesButton.Name = "yesButton";
            this.yesButton.TabIndex = 8;
            // 
            // noButton
            // 
            this.noButton.DialogResult = DialogResult.No;
            this.noButton.Location = new System.Drawing.Point( 328, 216 );
            this.noButton.Name = "noButton";
            this.noButton.TabIndex = 9;
            // 
            // FileReplaceForm
            // 
            this.AcceptButton = this.yesButton;
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.CancelButton = this.noButton;
            this.ClientSize = new System.Drawing.Size( 424, 248 );
            this.Controls.Add( this.noButton );
            this.Controls.Add( this.yesButton );
            this.Controls.Add( this.replaceFileLabel );
            this.Controls.Add( this.existingFilelabel );
            this.Controls.Add( this.pictureBox3 );
            this.Controls.Add( this.pictureBox2 );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.pictureBox1 );
            this.Controls.Add( this.fileNameMessageLabel );
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileReplaceForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.TopMost = true;
            this.ResumeLayout( false );
        }
        #endregion
    }
}
