/*
 * Runs the driver update window: at start-up it makes sure a download folder setting exists and,
 * if a progress file from an interrupted download is present, lists those drivers again with their
 * ticks preserved. A scan downloads a driver list from a configured address into
 * DriverDetails.xml, using the user's name and an MD5 hash of the password. initializeForm then
 * reads that file and passes it with the installation database to
 * DriverFileInformation.DriversToBeUpgraded, and populatePanel lays the drivers out under one
 * banner per version category. Downloading gathers the ticked drivers, confirms the estimated size
 * and hands them to a progress dialog. The credentials live in two fields shared by
 * getUserDetails, the scan and the account menu.
 */
namespace DriverDownload
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Utilities = Torleren.DownloadDriverUtilities;
    using System.Collections.Generic;
    using System.IO;
    using Torleren.Security;
    using System.Text;
    using System.Security.Cryptography;
    using Torleren.DownloadDriverUtilities;
    /// <summary>
    /// Main form that scans for driver updates and downloads the selected drivers.
    /// </summary>
    public class DriverUpdateForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button checkUpdatesButton;
        private System.Windows.Forms.Button downloadDriversButton;
        private System.Windows.Forms.Panel driverDescriptionsPanel;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem filemenuItem;
        private System.Windows.Forms.MenuItem editaccountMenuItem;
        private System.Windows.Forms.MenuItem exitMenuItem;
        /// <summary>
        /// File name, relative to the current directory, that a scan writes the driver list to and
        /// initializeForm reads and then deletes.
        /// </summary>
        public const string DriverDescriptionFileName = "DriverDetails.xml";
        /// <summary>
        /// Last driver list loaded, either from a scan or from an interrupted-download progress
        /// file.
        /// </summary>
        private Utilities.DriverDetailsCollection detailsCollection;
        private Utilities.AppSettingsManager appSettingsManager;
        /// <summary>
        /// Credentials held in memory; an empty name makes getUserDetails reload from settings even
        /// when asked to use the cached value.
        /// </summary>
        private string _userName = string.Empty;
        private string _userPassword = string.Empty;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Every description control created by populatePanel, kept flat so the download handler
        /// can collect selections without walking the nested banner controls.
        /// </summary>
        private List<DriverDescriptionUserControl> driverDescriptionControlList = new List<DriverDescriptionUserControl>();
        private Label downloadLabel;
        private MenuItem menuItem1;
        private MenuItem aboutMenuItem;
        /// <summary>
        /// Shared lookup for localized UI strings used by all the message boxes and captions below.
        /// </summary>
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DriverDownload.Resources.Strings", typeof(DriverUpdateForm).Assembly);
        /// <summary>
        /// Order matters: controls must exist before their captions are set, and appSettingsManager
        /// must be assigned before the download-location check and the resume check, because
        /// populatePanel reads display settings from it.
        /// </summary>
        public DriverUpdateForm()
        {
            InitializeComponent();
            setUpResourceStrings();
            // The download button stays hidden until populatePanel has at least one driver to
            // show.
            downloadDriversButton.Hide();
            appSettingsManager = AppSettingsManager.GetInstance();
            checkDriverDownloadLocation();
            checkPreviousDownloadInterrupted();

        }
        
        /// <summary>
        /// Replaces the designer captions with strings from the shared resource table, so the
        /// window follows the current UI culture.
        /// </summary>
        private void setUpResourceStrings()
        {
            downloadDriversButton.Text = resourceManager.GetString("ProceedDownload");
            checkUpdatesButton.Text = resourceManager.GetString("ScanPC");
            this.Text = resourceManager.GetString("MainTitle");
            descriptionLabel.Text = resourceManager.GetString("MainFormDescription");
            filemenuItem.Text = resourceManager.GetString("File");
            editaccountMenuItem.Text = resourceManager.GetString("EditTorlerenAccount");
            exitMenuItem.Text = resourceManager.GetString("Exit");
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DriverUpdateForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.checkUpdatesButton = new System.Windows.Forms.Button();
            this.downloadDriversButton = new System.Windows.Forms.Button();
            this.driverDescriptionsPanel = new System.Windows.Forms.Panel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.filemenuItem = new System.Windows.Forms.MenuItem();
            this.editaccountMenuItem = new System.Windows.Forms.MenuItem();
            this.exitMenuItem = new System.Windows.Forms.MenuItem();
            this.downloadLabel = new System.Windows.Forms.Label();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.aboutMenuItem = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
            this.descriptionLabel.Name = "descriptionLabel";
            // 
            // checkUpdatesButton
            // 
            this.checkUpdatesButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.checkUpdatesButton, "checkUpdatesButton");
            this.checkUpdatesButton.Name = "checkUpdatesButton";
            this.checkUpdatesButton.Click += new System.EventHandler(this.checkUpdatesButton_Click);
            // 
            // downloadDriversButton
            // 
            this.downloadDriversButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.downloadDriversButton, "downloadDriversButton");
            this.downloadDriversButton.Name = "downloadDriversButton";
            this.downloadDriversButton.Click += new System.EventHandler(this.downloadDriversButton_Click);
            // 
            // driverDescriptionsPanel
            // 
            resources.ApplyResources(this.driverDescriptionsPanel, "driverDescriptionsPanel");
            this.driverDescriptionsPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.driverDescriptionsPanel.Name = "driverDescriptionsPanel";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.filemenuItem,
            this.menuItem1});
            // 
            // filemenuItem
            // 
            this.filemenuItem.Index = 0;
            this.filemenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.editaccountMenuItem,
            this.exitMenuItem});
            resources.ApplyResources(this.filemenuItem, "filemenuItem");
            // 
            // editaccountMenuItem
            // 
            this.editaccountMenuItem.Index = 0;
            resources.ApplyResources(this.editaccountMenuItem, "editaccountMenuItem");
            this.editaccountMenuItem.Click += new System.EventHandler(this.editDetails_Click);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Index = 1;
            resources.ApplyResources(this.exitMenuItem, "exitMenuItem");
            this.exitMenuItem.Click += new System.EventHandler(this.exit_Click);
            // 
            // downloadLabel
            // 
            this.downloadLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.downloadLabel, "downloadLabel");
            this.downloadLabel.Name = "downloadLabel";
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.aboutMenuItem});
            resources.ApplyResources(this.menuItem1, "menuItem1");
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Index = 0;
            resources.ApplyResources(this.aboutMenuItem, "aboutMenuItem");
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            // 
            // DriverUpdateForm
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.downloadLabel);
            this.Controls.Add(this.driverDescriptionsPanel);
            this.Controls.Add(this.downloadDriversButton);
            this.Controls.Add(this.checkUpdatesButton);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.pictureBox1);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "DriverUpdateForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Single-instance guard: the process list for this name includes the current process,
            // so a length above 1 means another copy is running.
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);
            if (processes.Length > 1)
            {
                // Bring the already running instance to the front.
                foreach (System.Diagnostics.Process process in processes)
                {
                    // Skips its own entry and restores and focuses every other copy's main window;
                    // this copy then ends without opening a form.
                    if (process.Id != currentProcess.Id)
                    {
                        Utilities.WinAPI.ShowWindowAsync(process.MainWindowHandle, Utilities.WinAPI.SW_SHOWNORMAL);
                        Utilities.WinAPI.SetForegroundWindow(process.MainWindowHandle);
                    }
                }
            }
            else
            {
                // Only the first instance gets as far as creating the main form.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new DriverUpdateForm());
            }

        }

        /// <summary>
        /// Loads the list written by a scan and shows it; every failure path ends in a message box
        /// rather than an exception.
        /// </summary>
        private void initializeForm()
        {
            detailsCollection = new Utilities.DriverDetailsCollection();
            XmlSerializer serializer = new XmlSerializer(typeof(DriverDetailsCollection));
            string path = System.IO.Path.Combine(Environment.CurrentDirectory, DriverDescriptionFileName);
            // A missing file is reported as FileNotFound, which is what the user sees when the
            // list download did not produce a file.
            if (File.Exists(path))
            {
                FileStream fs = null;
                try
                {
                    fs = new FileStream(path, FileMode.Open);
                    detailsCollection = (DriverDetailsCollection)serializer.Deserialize(fs);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, string.Format(resourceManager.GetString("UnableToInterpretFileErrorMessage"), "\n") + "\n" + ex.Message, resourceManager.GetString("MainTitle"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    // On a parse failure the file is left on disk and the panel keeps whatever it
                    // showed before.
                    return;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
                try
                {
                    // The installation path is needed to open the translation database; without it
                    // the whole update comparison is abandoned with an error message.
                    if (string.IsNullOrEmpty(DriverFileInformation.TorlerenInstallPath()))
                    {
                        throw new Exception("Can't find Torleren SCADA installation location.");
                    }
                    // When the list has no driver entries, the comparison and panel rebuild are
                    // skipped and only the label is updated.
                    if (detailsCollection.DriverDetails != null)
                    {
                        Utilities.DatabaseReader databaseReader = new Utilities.DatabaseReader(DriverFileInformation.TorlerenInstallPath());
                        System.Data.DataSet translationDatabaseDataSet = databaseReader.ReadDataSet();
                        DriverFileInformation.DriversToBeUpgraded(translationDatabaseDataSet, detailsCollection);
                        populatePanel(detailsCollection, false);
                    }
                    // The label turns black for NO_ERROR and red for any other download error, and
                    // shows the description sent with the list.
                    downloadLabel.ForeColor = detailsCollection.DownloadError == Torleren.DownloadDriverUtilities.DownloadErrors.NO_ERROR ? Color.Black : Color.Red;
                    downloadLabel.Text = detailsCollection.DownloadDescription;
                    // The list file is deleted only after it has been applied; if anything in this
                    // block throws, it stays on disk.
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    MessageBox.Show(this, e.Message, resourceManager.GetString("MainTitle"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            else
            {
                MessageBox.Show(this, resourceManager.GetString("FileNotFound"), resourceManager.GetString("MainTitle"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Restores the view after an interrupted download: the progress file holds the drivers
        /// still outstanding and their description.
        /// </summary>
        private void checkPreviousDownloadInterrupted()
        {
            string path = System.IO.Path.Combine(Environment.CurrentDirectory, DownLoadDriver.DownLoadProgressFileName);
            if (File.Exists(path))
            {
                detailsCollection = new Utilities.DriverDetailsCollection();
                XmlSerializer serializer = new XmlSerializer(typeof(DriverDetailsCollection));
                FileStream fs = null;
                try
                {
                    fs = new FileStream(path, FileMode.Open);
                    detailsCollection = (DriverDetailsCollection)serializer.Deserialize(fs);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, string.Format(resourceManager.GetString("UnableToInterpretFileErrorMessage"), "\n") + "\n" + ex.Message, resourceManager.GetString("MainTitle"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    // The progress file is deleted in the finally block, so a file that cannot be
                    // parsed is removed too and is not offered again.
                    File.Delete(path);
                }
                downloadLabel.ForeColor = Color.Red;
                downloadLabel.Text = detailsCollection.DownloadDescription;
                // showSelected is true here so the restored drivers appear with their selection,
                // unlike a fresh scan.
                populatePanel(detailsCollection, true);
            }
        }

        /// <summary>
        /// Rebuilds the panel from scratch each time; the method's detailsCollection parameter
        /// shadows the field.
        /// </summary>
        private void populatePanel(Utilities.DriverDetailsCollection detailsCollection, bool showSelected)
        {
            driverDescriptionsPanel.Controls.Clear();
            driverDescriptionControlList.Clear();
            downloadDriversButton.Hide();
            int numberOfDrivers = 0;
            bool haveToShowUpToDateBanner = false;
            int height = 0;
            int bannerHeight = 0;
            BannerUserControl previousBanner = null;
            // Four fixed slots give the display order: not installed, newer remotely, installed is
            // latest, installed beta. A slot is assigned only when its setting reads exactly
            // "Checked". Example: with only DisplayRecommended and DisplayBetas checked, slots 0
            // and 3 are set and the panel shows the not-installed banner followed by the beta
            // banner.
            Torleren.DownloadDriverUtilities.VersionDifference[] versionOrder = new Torleren.DownloadDriverUtilities.VersionDifference[4];
            if (appSettingsManager.GetValue("DisplayRecommended", string.Empty) == "Checked")
                versionOrder[0] = Torleren.DownloadDriverUtilities.VersionDifference.NotInstalled;
            if (appSettingsManager.GetValue("DisplayNew", string.Empty) == "Checked")
                versionOrder[1] = Torleren.DownloadDriverUtilities.VersionDifference.RemoteIsLatest;
            if (appSettingsManager.GetValue("DisplayInstalled", string.Empty) == "Checked")
                versionOrder[2] = Torleren.DownloadDriverUtilities.VersionDifference.LocalIsLatest;
            if (appSettingsManager.GetValue("DisplayBetas", string.Empty) == "Checked")
                versionOrder[3] = Torleren.DownloadDriverUtilities.VersionDifference.LocalIsBeta;

            for (int i = 0; i < 4; i++)
            {
                // Slots that were never assigned are skipped if they equal Invalid.
                if (versionOrder[i] != Torleren.DownloadDriverUtilities.VersionDifference.Invalid)
                {
                    int driversInBanner = 0;
                    foreach (Torleren.DownloadDriverUtilities.DriverInformation driverInformation in detailsCollection.DriverDetails)
                    {
                        if (versionOrder[i] == driverInformation.Difference)
                        {
                            // A banner is created lazily on the first matching driver, so
                            // categories with no drivers produce no banner.
                            if (driversInBanner == 0)
                            {
                                BannerUserControl banner = new BannerUserControl(driverInformation.Difference);
                                banner.Location = new Point(0, height);
                                driverDescriptionsPanel.Controls.Add(banner);
                                // height tracks the panel's running bottom edge (banners and their
                                // drivers), while bannerHeight tracks the current banner's own
                                // size, starting at its header height.
                                height += banner.Height;
                                bannerHeight = banner.Height;
                                previousBanner = banner;
                                banner.Expanded += new ExpandEventHandler(banner_Expanded);
                            }
                            DriverDescriptionUserControl descriptionUserControl = new DriverDescriptionUserControl(driverInformation, showSelected);
                            // Description controls are children of the banner, positioned below
                            // the header and any earlier drivers in that banner, so collapsing a
                            // banner hides them.
                            descriptionUserControl.Location = new Point(0, bannerHeight);
                            bannerHeight += descriptionUserControl.Height;
                            height += descriptionUserControl.Height;
                            // The same control is also kept in the flat list that
                            // downloadDriversButton_Click reads for selections.
                            driverDescriptionControlList.Add(descriptionUserControl);
                            previousBanner.Controls.Add(descriptionUserControl);
                            driversInBanner++;
                            numberOfDrivers++;
                        }
                    }
                    if (i == 0)
                    {
                        // The up-to-date banner appears only when the not-installed category is
                        // enabled, found no drivers, and the installed-is-latest category is not
                        // being displayed.
                        if (driversInBanner == 0 && versionOrder[2] == Torleren.DownloadDriverUtilities.VersionDifference.Invalid)
                        {
                            // No new drivers show the uptodate banner.
                            UpToDateBannerUserControl uptoDate = new UpToDateBannerUserControl();
                            uptoDate.Location = new Point(0, height);
                            height += uptoDate.Height;
                            driverDescriptionsPanel.Controls.Add(uptoDate);
                            haveToShowUpToDateBanner = true;
                        }
                    }
                    // Change the height of the banner accordingly.
                    if (previousBanner != null)
                    {
                        // Grows the banner to enclose all of its driver rows, e.g. a header of 20
                        // plus two rows of 60 gives 140.
                        previousBanner.Height = bannerHeight;
                    }
                }
            }
            // Either the download button is shown, or, when nothing matched and no up-to-date
            // banner was added, a no-results banner fills the panel.
            if (numberOfDrivers > 0)
            {
                downloadDriversButton.Show();
            }
            else if(!haveToShowUpToDateBanner)
            {
                NoResultBannerUserControl noResult = new NoResultBannerUserControl();
                noResult.Location = new Point(0, height);
                driverDescriptionsPanel.Controls.Add(noResult);
            }
        }

        /// <summary>
        /// Keeps the stacked layout tight when a banner grows or shrinks: every panel control after
        /// the sender, in Controls order (the order populatePanel added them top to bottom), moves
        /// by the height change. Example: a banner going from 140 to 20 shifts everything below it
        /// up by 120.
        /// </summary>
        private void banner_Expanded(object sender, ExpandEventArgs e)
        {
            bool startClosing = false;
            int shiftBy = 0;
            foreach (Control control in driverDescriptionsPanel.Controls)
            {
                if (!startClosing)
                {
                    if (sender == control)
                    {
                        startClosing = true;
                        shiftBy = e.NewHeight - e.OldHeight;
                    }
                }
                else
                {
                    control.Top += shiftBy;
                }
            }
        }

        /// <summary>
        /// Runs only when a user name is available or the user supplies one; getUserDetails returns
        /// true when the login dialog was cancelled.
        /// </summary>
        private void downloadDriversButton_Click(object sender, System.EventArgs e)
        {
            if (getUserDetails(true) == false)
            {
                List<DriverInformation> driverList = new List<DriverInformation>();
                float totalFileSize = 0;
                foreach (DriverDescriptionUserControl descriptionUserControl in driverDescriptionControlList)
                {
                    if (descriptionUserControl.DriverSelected)
                    {
                        driverList.Add(descriptionUserControl.DriverDetails);
                        // FileSize is a string in the driver details, parsed as a whole number and
                        // summed for the estimate dialog.
                        totalFileSize += long.Parse(descriptionUserControl.DriverDetails.FileSize);
                    }
                }
                // With nothing ticked, the user is warned and no estimate or download dialog is
                // shown.
                if (driverList.Count == 0)
                {
                    MessageBox.Show(resourceManager.GetString("SelectDrivers"), resourceManager.GetString("MainTitle"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                DownloadEstimateForm estimateForm = new DownloadEstimateForm(totalFileSize);
                if (estimateForm.ShowDialog() == DialogResult.OK)
                {
                    DriverDetailsCollection selectedDriverDetailsCollection = new DriverDetailsCollection();
                    // The description travels with the selected drivers;
                    // checkPreviousDownloadInterrupted displays a progress file's
                    // DownloadDescription in red.
                    selectedDriverDetailsCollection.DownloadDescription = "The driver download was interrupted. The following drivers were not downloaded. Click proceed to continue download or Scan PC to refresh the driver list.";
                    selectedDriverDetailsCollection.DriverDetails = driverList.ToArray();
                    Utilities.DownloadDriverProgressForm downloadDriverProgressForm = new Torleren.DownloadDriverUtilities.DownloadDriverProgressForm(this, selectedDriverDetailsCollection);
                    downloadDriverProgressForm.ShowDialog();
                    // Only a download that was not cancelled clears the panel; after a cancel the
                    // list stays so the user can retry.
                    if (!downloadDriverProgressForm.DownLoadCancelled)
                    {
                        // Clear the panel.
                        driverDescriptionsPanel.Controls.Clear();
                        driverDescriptionControlList.Clear();
                        downloadDriversButton.Hide();
                        downloadLabel.ForeColor = Color.Black;
                        downloadLabel.Text = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the login dialog was needed and then cancelled. With useCached
        /// true and a name already in memory nothing is reloaded; otherwise the stored, encrypted
        /// name and password are decrypted, and if either is empty the login dialog is shown
        /// prefilled with whatever was found.
        /// </summary>
        private bool getUserDetails(bool useCached)
        {
            bool cancelled = false;
            if (_userName.Length == 0 || useCached == false)
            {
                _userName = Encryption.DecryptData(appSettingsManager.GetValue("UserName", string.Empty));
                _userPassword = Encryption.DecryptData(appSettingsManager.GetValue("UserPassword", string.Empty));
                if (_userName.Length == 0 || _userPassword.Length == 0)
                {
                    EnterUserAccount enterUserAccount = new EnterUserAccount();
                    enterUserAccount.UserName = _userName;
                    enterUserAccount.UserPassword = _userPassword;
                    enterUserAccount.ShowDialog(this);
                    if (enterUserAccount.DialogResult == DialogResult.OK)
                    {
                        _userName = enterUserAccount.UserName;
                        _userPassword = enterUserAccount.UserPassword;
                    }
                    else
                    {
                        cancelled = true;
                    }
                }
            }
            // Repaints the main window after the modal dialog closes.
            this.Refresh();
            return cancelled;
        }

        /// <summary>
        /// Always reloads credentials from settings (useCached false) before a scan.
        /// </summary>
        private void checkUpdatesButton_Click(object sender, System.EventArgs e)
        {
            if (getUserDetails(false) == false)
            {
                MD5 md5Hash = MD5.Create();
                // The password is hashed with MD5 over its bytes in the system default encoding
                // and written as lowercase hex, two digits per byte, so the 16-byte hash becomes
                // 32 characters in the query string.
                byte[] data = md5Hash.ComputeHash(Encoding.Default.GetBytes(_userPassword));
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
                Cursor.Current = Cursors.WaitCursor;
                StringBuilder url = new StringBuilder(appSettingsManager.GetValue("DriverDescriptionURL"));
                // The user name is escaped for the query string, while the hex digest needs no
                // escaping.
                url.AppendFormat("?user={0}&pass={1}", Uri.EscapeDataString(_userName), sBuilder.ToString());
                string outputFileName = System.IO.Path.Combine(Environment.CurrentDirectory, DriverDescriptionFileName);
                // Delete the resume file as we are on a fresh search.
                string resumeFileName = System.IO.Path.Combine(Environment.CurrentDirectory, DownLoadDriver.DownLoadProgressFileName);
                // A fresh scan discards any interrupted-download progress file and the previous
                // list, so initializeForm can only read the file this scan writes.
                if (File.Exists(resumeFileName))
                {
                    File.Delete(resumeFileName);
                }
                if (File.Exists(outputFileName))
                {
                    File.Delete(outputFileName);
                }

                DownloadListProgressForm downProcessForm = new DownloadListProgressForm(new Uri(url.ToString()), outputFileName);
                // Any result other than Abort leads to initializeForm, which itself reports a
                // missing file.
                if (downProcessForm.ShowDialog(this) != DialogResult.Abort)
                {
                    initializeForm();
                }
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Replaces the in-memory credentials when the dialog is confirmed; whether they are also
        /// stored depends on the dialog's remember box.
        /// </summary>
        private void editDetails_Click(object sender, System.EventArgs e)
        {
            EnterUserAccount editDetailsForm = new EnterUserAccount();
            if (editDetailsForm.ShowDialog(this) == DialogResult.OK)
            {
                _userName = editDetailsForm.UserName;
                _userPassword = editDetailsForm.UserPassword;
            }
        }

        private void exit_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs only when no download folder is configured; it creates a folder under the common
        /// application data directory and records its path in settings.
        /// </summary>
        private void checkDriverDownloadLocation()
        {
            string location = appSettingsManager.GetValue("DownloadDriverLocation", string.Empty);
            if (location.Length == 0)
            {
                location = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorlerenSCADA Driver downloads");
                // Check that we have the directory setup.
                if (!Directory.Exists(location))
                {
                    Directory.CreateDirectory(location);
                }
                appSettingsManager.SetValue("DownloadDriverLocation", location);
            }
        }

        /// <summary>
        /// Forwards to the scan handler only while the scan button is visible and enabled, so it
        /// cannot start a scan the button would not allow.
        /// </summary>
        private void checkDriverLabel_Click(object sender, EventArgs e)
        {
            if (this.checkUpdatesButton.Visible == true && this.checkUpdatesButton.Enabled == true)
            {
                checkUpdatesButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Forwards to the download handler under the same visible-and-enabled rule, so it does
        /// nothing while the download button is hidden.
        /// </summary>
        private void downloadDriverLabel_Click(object sender, EventArgs e)
        {
            if (this.downloadDriversButton.Visible == true && this.downloadDriversButton.Enabled == true)
            {
                downloadDriversButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Shows the about box modally with no owner window.
        /// </summary>
        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            aboutBox.ShowDialog();
        }
    }
}
