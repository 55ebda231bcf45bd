/*
 * Confirmation dialog shown before a download. The caller passes the total size, and the
 * constructor turns it into a whole-second estimate at a fixed rate and formats both values into
 * the label. OK and Cancel close the dialog with DialogResult.OK or DialogResult.Cancel for the
 * caller to read.
 */
namespace DriverDownload
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the total size of the selected drivers and the estimated download time before the download.
    /// </summary>
    public class DownloadEstimateForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label estimateLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DriverDownload.Resources.Strings", typeof(DownloadEstimateForm).Assembly);
        // The estimate assumes a 1 Mbit/s connection.
        private const float bytesPerSecond = 125000F;

        public DownloadEstimateForm(float totalFileSize)
        {
            InitializeComponent();
            this.Text = resourceManager.GetString("MainTitle");
            okButton.Text = resourceManager.GetString("OK");
            cancelButton.Text = resourceManager.GetString("Cancel");
            // Dividing by 125000 and rounding up gives whole seconds: 300,000 gives 2.4, which
            // becomes 3 seconds (00:00:03). Any non-zero size shows at least one second, and zero
            // shows 00:00:00.
            TimeSpan estimate = TimeSpan.FromSeconds(Math.Ceiling(totalFileSize / bytesPerSecond));
            // The raw float size is format argument 0 and the TimeSpan is argument 1 of the
            // "DownloadEstimate" resource string.
            estimateLabel.Text = string.Format(resourceManager.GetString("DownloadEstimate"), totalFileSize, estimate);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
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
            this.estimateLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // estimateLabel
            // 
            this.estimateLabel.Location = new System.Drawing.Point(12, 12);
            this.estimateLabel.Name = "estimateLabel";
            this.estimateLabel.Size = new System.Drawing.Size(336, 64);
            this.estimateLabel.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(192, 84);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(273, 84);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            // 
            // DownloadEstimateForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(360, 119);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.estimateLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadEstimateForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
