namespace DriverDownload
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Reflection;

    /// <summary>
    /// Banner shown when the installed drivers are up to date.
    /// </summary>
    public class UpToDateBannerUserControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DriverDownload.Resources.Strings", typeof(UpToDateBannerUserControl).Assembly);

        public UpToDateBannerUserControl()
        {
            InitializeComponent();
            label1.Text = resourceManager.GetString("UpToDate");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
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
          this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
          this.label1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
          this.label1.Location = new System.Drawing.Point(16, 0);
          this.label1.Name = "label1";
          this.label1.Size = new System.Drawing.Size(312, 23);
          this.label1.TabIndex = 0;
          // 
          // UpToDateBannerUserControl
          // 
          this.BackColor = System.Drawing.Color.ForestGreen;
          this.Controls.Add(this.label1);
          this.ForeColor = System.Drawing.SystemColors.ActiveCaption;
          this.Name = "UpToDateBannerUserControl";
          this.Size = new System.Drawing.Size(590, 20);
          this.ResumeLayout(false);
        }
        #endregion



    }
}
