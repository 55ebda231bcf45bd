/*
 * One selectable row built from a DriverInformation. The constructor puts the driver's name on the
 * check box, formats the version, local version, date and file size into the details line, and
 * puts the description underneath. The caller sets the initial tick through showSelected, then
 * reads DriverSelected and DriverDetails to learn which drivers the user chose.
 */
namespace DriverDownload
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Torleren.DownloadDriverUtilities;

    /// <summary>
    /// One driver row: a check box to select the driver, with its versions, date, size and description.
    /// </summary>
    public class DriverDescriptionUserControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.CheckBox selectedCheckBox;
        private System.Windows.Forms.Label detailsLabel;
        private System.Windows.Forms.Label descriptionLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DriverDownload.Resources.Strings", typeof(DriverDescriptionUserControl).Assembly);
        /// <summary>
        /// Kept so DriverDetails can return the driver together with the row's selection state.
        /// </summary>
        private DriverInformation driverDetails;

        public DriverDescriptionUserControl(DriverInformation driverDetails, bool showSelected)
        {
            InitializeComponent();
            this.driverDetails = driverDetails;
            selectedCheckBox.Text = driverDetails.Name;
            selectedCheckBox.Checked = showSelected;
            // Format arguments of the "DriverDetails" resource string, in order: 0 version, 1
            // local version, 2 date, 3 file size.
            detailsLabel.Text = string.Format(resourceManager.GetString("DriverDetails"), driverDetails.Version, driverDetails.LocalVersion, driverDetails.Date, driverDetails.FileSize);
            descriptionLabel.Text = driverDetails.Description;
        }

        public bool DriverSelected
        {
            // Reads the check box live, so it reflects the user's latest click, not only the
            // initial showSelected value.
            get { return selectedCheckBox.Checked; }
        }

        public DriverInformation DriverDetails
        {
            get { return driverDetails; }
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

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.selectedCheckBox = new System.Windows.Forms.CheckBox();
            this.detailsLabel = new System.Windows.Forms.Label();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // selectedCheckBox
            // 
            this.selectedCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.selectedCheckBox.Location = new System.Drawing.Point(16, 2);
            this.selectedCheckBox.Name = "selectedCheckBox";
            this.selectedCheckBox.Size = new System.Drawing.Size(160, 20);
            this.selectedCheckBox.TabIndex = 0;
            // 
            // detailsLabel
            // 
            this.detailsLabel.Location = new System.Drawing.Point(176, 5);
            this.detailsLabel.Name = "detailsLabel";
            this.detailsLabel.Size = new System.Drawing.Size(410, 16);
            this.detailsLabel.TabIndex = 1;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Location = new System.Drawing.Point(34, 24);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(552, 28);
            this.descriptionLabel.TabIndex = 2;
            // 
            // DriverDescriptionUserControl
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.detailsLabel);
            this.Controls.Add(this.selectedCheckBox);
            this.Name = "DriverDescriptionUserControl";
            this.Size = new System.Drawing.Size(590, 56);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
