/*
 * Modal login dialog that collects a user name and password, insists both are non-empty and, when
 * the remember box is ticked, stores both encrypted in the application settings before closing
 * with OK. The caller prefills it through the UserName and UserPassword properties and reads them
 * back after OK; on showing, focus goes to the first empty box. Cancel closes with Cancel and
 * leaves settings untouched.
 */
namespace DriverDownload
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Torleren.DownloadDriverUtilities;
    using Torleren.Security;
    using System.Reflection;

    public class EnterUserAccount : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox userAccountTextBox;
        private System.Windows.Forms.TextBox userPasswordTextBox;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label userAccountLabel;
        private System.Windows.Forms.Label userPasswordLabel;
        private System.Windows.Forms.LinkLabel passwordLinkLabel;
        private System.Windows.Forms.CheckBox saveToLocalCheckBox;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Shared lookup for the localized captions set in the constructor.
        /// </summary>
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DriverDownload.Resources.Strings", typeof(EnterUserAccount).Assembly);

        public EnterUserAccount()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Captions are replaced after InitializeComponent so the localized strings override
            // the designer resources.
            saveToLocalCheckBox.Text = resourceManager.GetString("Remember");
            userAccountLabel.Text = resourceManager.GetString("login");
            cancelButton.Text = resourceManager.GetString("Cancel");
            this.Text = resourceManager.GetString("EnterDetails");
            okButton.Text = resourceManager.GetString("OK");
            userPasswordLabel.Text = resourceManager.GetString("password");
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnterUserAccount));
            this.userAccountTextBox = new System.Windows.Forms.TextBox();
            this.userPasswordTextBox = new System.Windows.Forms.TextBox();
            this.saveToLocalCheckBox = new System.Windows.Forms.CheckBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.userAccountLabel = new System.Windows.Forms.Label();
            this.userPasswordLabel = new System.Windows.Forms.Label();
            this.passwordLinkLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // userAccountTextBox
            // 
            resources.ApplyResources(this.userAccountTextBox, "userAccountTextBox");
            this.userAccountTextBox.Name = "userAccountTextBox";
            // 
            // userPasswordTextBox
            // 
            resources.ApplyResources(this.userPasswordTextBox, "userPasswordTextBox");
            this.userPasswordTextBox.Name = "userPasswordTextBox";
            // 
            // saveToLocalCheckBox
            // 
            resources.ApplyResources(this.saveToLocalCheckBox, "saveToLocalCheckBox");
            this.saveToLocalCheckBox.Name = "saveToLocalCheckBox";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // userAccountLabel
            // 
            this.userAccountLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.userAccountLabel, "userAccountLabel");
            this.userAccountLabel.Name = "userAccountLabel";
            // 
            // userPasswordLabel
            // 
            this.userPasswordLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.userPasswordLabel, "userPasswordLabel");
            this.userPasswordLabel.Name = "userPasswordLabel";
            // 
            // passwordLinkLabel
            // 
            resources.ApplyResources(this.passwordLinkLabel, "passwordLinkLabel");
            this.passwordLinkLabel.Name = "passwordLinkLabel";
            this.passwordLinkLabel.TabStop = true;
            this.passwordLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.passwordLinkLabel_LinkClicked);
            // 
            // EnterUserAccount
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.passwordLinkLabel);
            this.Controls.Add(this.userPasswordLabel);
            this.Controls.Add(this.userAccountLabel);
            this.Controls.Add(this.saveToLocalCheckBox);
            this.Controls.Add(this.userPasswordTextBox);
            this.Controls.Add(this.userAccountTextBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterUserAccount";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

        /// <summary>
        /// Validation stops at the first empty field and keeps the dialog open, with no
        /// DialogResult set.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            if (userAccountTextBox.Text.Length == 0)
            {
                MessageBox.Show(resourceManager.GetString("UserSpecified"));
                return;
            }

            if (userPasswordTextBox.Text.Length == 0)
            {
                MessageBox.Show(resourceManager.GetString("UserPasswordSpecified"));
                return;
            }

            // Settings are changed and saved only when remembering is requested; otherwise the
            // values reach the caller only through the properties.
            if (saveToLocalCheckBox.Checked)
            {
                AppSettingsManager settingsManager = AppSettingsManager.GetInstance();
                settingsManager.SetValue("UserName", Encryption.EncryptData(userAccountTextBox.Text));
                settingsManager.SetValue("UserPassword", Encryption.EncryptData(userPasswordTextBox.Text));
                settingsManager.Save();
            }
            DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Setting null stores an empty string, so the getter never returns null and callers can
        /// test Length directly.
        /// </summary>
        public string UserName
        {
            get { return userAccountTextBox.Text; }
            set
            {
                if (value == null) value = string.Empty;
                userAccountTextBox.Text = value;
            }
        }

        /// <summary>
        /// Same null-to-empty rule as UserName.
        /// </summary>
        public string UserPassword
        {
            get { return userPasswordTextBox.Text; }
            set
            {
                if (value == null) value = string.Empty;
                userPasswordTextBox.Text = value;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Opens the lost-password web page through the shell's default handler and releases the
        /// process object straight away.
        /// </summary>
        private void passwordLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();

            p.StartInfo.FileName = "http://www.scada-vendor.example/index.php?option=com_user_extended&task=lostPassword";
            p.Start();
            p.Close();
        }

        // Called when the dialog has been shown. We need to take the focus
        // and move the cursor to the correct textbox to be helpful.
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Focuses the name box if it is empty, else the password box if that is empty; when
            // both are filled, the default focus is kept.
            if (userAccountTextBox.Text.Length == 0)
            {
                userAccountTextBox.Select();
            }
            else
            {
                if (userPasswordTextBox.Text.Length == 0)
                {
                    userPasswordTextBox.Select();
                }
            }
        }
    }
}
