/*
 * Modal dialog that fetches one file with its own WebClient. The constructor stores the address
 * and target file name and wires the progress and completion handlers. OnLoad then starts the
 * asynchronous download, progress events move the bar, and the completion handler sets
 * DialogResult, which closes the dialog. The Cancel button carries DialogResult.Abort, so clicking
 * it closes the dialog at once while its click handler asks the WebClient to stop.
 */
namespace DriverDownload
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Windows.Forms;

    /// <summary>
    /// Downloads the driver list into a file while showing the progress. Closes with OK when the
    /// file is saved, and with Abort on an error or when cancelled.
    /// </summary>
    public class DownloadListProgressForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label downloadingLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button cancelButton;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DriverDownload.Resources.Strings", typeof(DownloadListProgressForm).Assembly);
        /// <summary>
        /// Created with the form and disposed in Dispose, so each dialog performs a single
        /// download.
        /// </summary>
        private WebClient webClient = new WebClient();
        private Uri address;
        private string outputFileName;

        public DownloadListProgressForm(Uri address, string outputFileName)
        {
            InitializeComponent();
            this.Text = resourceManager.GetString("MainTitle");
            downloadingLabel.Text = resourceManager.GetString("DownloadingList");
            cancelButton.Text = resourceManager.GetString("Cancel");
            this.address = address;
            this.outputFileName = outputFileName;
            // Wired before OnLoad starts the download so no event is missed. WebClient raises
            // these events through the synchronization context of the starting thread, so the
            // handlers can update controls directly.
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                webClient.Dispose();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.downloadingLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // downloadingLabel
            // 
            this.downloadingLabel.Location = new System.Drawing.Point(8, 8);
            this.downloadingLabel.Name = "downloadingLabel";
            this.downloadingLabel.Size = new System.Drawing.Size(400, 23);
            this.downloadingLabel.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(8, 40);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(400, 23);
            this.progressBar.TabIndex = 1;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.cancelButton.Location = new System.Drawing.Point(326, 76);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(82, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // DownloadListProgressForm
            // 
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 108);
            this.ControlBox = false;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.downloadingLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadListProgressForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Started here rather than in the constructor, so nothing is fetched unless the dialog
            // is actually shown.
            webClient.DownloadFileAsync(address, outputFileName);
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs 0 to 100, which matches the ProgressBar's default Minimum
            // and Maximum.
            progressBar.Value = e.ProgressPercentage;
        }

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cancel has already closed the form with Abort.
            if (e.Cancelled)
            {
                return;
            }
            // Shows the error text owned by this dialog, then closes it with Abort, the same
            // result as a cancel.
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, resourceManager.GetString("MainTitle"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                DialogResult = DialogResult.Abort;
                return;
            }
            // Fills the bar before closing, whatever value the last progress event reported.
            progressBar.Value = progressBar.Maximum;
            DialogResult = DialogResult.OK;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Only requests a stop. The completion event that follows has Cancelled set and
            // returns without touching DialogResult.
            webClient.CancelAsync();
        }
    }
}
