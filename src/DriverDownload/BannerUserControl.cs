namespace DriverDownload
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Torleren.DownloadDriverUtilities;

    /// <summary>
    /// Heading strip of one group of drivers. The form adds the group's rows below the heading;
    /// clicking the heading collapses the group to the heading or expands it back.
    /// </summary>
    public class BannerUserControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DriverDownload.Resources.Strings", typeof(BannerUserControl).Assembly);
        private int expandedHeight;

        /// <summary>
        /// Raised when a click on the heading has collapsed or expanded the group.
        /// </summary>
        public event ExpandEventHandler Expanded;

        public BannerUserControl(VersionDifference difference)
        {
            InitializeComponent();
            label1.Text = resourceManager.GetString(difference.ToString() + "Banner");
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
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.SteelBlue;
            this.label1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(16, 0, 0, 0);
            this.label1.Size = new System.Drawing.Size(590, 20);
            this.label1.TabIndex = 0;
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // BannerUserControl
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.label1);
            this.Name = "BannerUserControl";
            this.Size = new System.Drawing.Size(590, 20);
            this.ResumeLayout(false);
        }
        #endregion

        private void label1_Click(object sender, EventArgs e)
        {
            int oldHeight = Height;
            if (Height > label1.Height)
            {
                expandedHeight = Height;
                Height = label1.Height;
            }
            else
            {
                Height = expandedHeight;
            }
            if (Expanded != null)
            {
                Expanded(this, new ExpandEventArgs(oldHeight, Height));
            }
        }
    }
}
