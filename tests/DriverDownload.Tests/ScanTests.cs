/*
 * Runs Scan PC end to end. It stores encrypted credentials, clicks Scan PC, lets only the list
 * download dialog run and checks the banners built from the portal's list against the installed
 * versions. Helpers handed to Dialogs answer each form as it opens: OK to the estimate, Open
 * Folder after a download, or a Cancel or a close timed to a worker that is held or stalled. The
 * worker thread is captured through reflection or from the replace prompt's own thread. The cancel
 * and close tests watch AppDomain.UnhandledException, join the worker and open a new window to
 * check that the interrupted list is offered again. Further tests cover the install lookup,
 * DatabaseReader's errors and the version comparison.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Torleren.DownloadDriverUtilities;
using Torleren.Security;
using Xunit;

namespace DriverDownload.Tests
{
    /// <summary>
    /// Scan PC against the stand-ins: the driver portal (stubs/portal), the sample installation
    /// (stubs/install.txt) found through the registry and its INI, and the dBASE ODBC driver.
    /// </summary>
    public class ScanTests
    {
        /// <summary>
        /// Stores the encrypted name and password, shows a new window and clicks Scan PC. Any form
        /// other than the list dialog is closed at once and fails the assertion after the scan. The
        /// caller owns and disposes the returned window.
        /// </summary>
        private static DriverUpdateForm scan(string userName, string password)
        {
            AppSettingsManager settings = AppSettingsManager.GetInstance();
            settings.SetValue("UserName", Encryption.EncryptData(userName));
            settings.SetValue("UserPassword", Encryption.EncryptData(password));
            DriverUpdateForm form = new DriverUpdateForm();
            form.Show();
            using (Dialogs dialogs = new Dialogs(dialog => { if (!(dialog is DownloadListProgressForm)) dialog.Close(); }))
            {
                ((Button)form.Controls["checkUpdatesButton"]).PerformClick();
                Assert.All(dialogs.Opened, dialog => Assert.IsType<DownloadListProgressForm>(dialog));
            }
            return form;
        }

        [Fact]
        public void ScanPcShowsThePortalsDriversInTheirBannersWithTheirLocalVersions()
        {
            using (DriverUpdateForm form = scan("demo", "demo-password"))
            {
                var banners = form.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>().Select(banner =>
                    banner.Controls[0].Text + ": " + string.Join(", ", banner.Controls.OfType<DriverDescriptionUserControl>().Select(row => row.DriverDetails.Name + " " + row.DriverDetails.LocalVersion)));
                Assert.Equal(new[] {
                    "Recommended drivers not installed: ABB , ALLENBRADLEY ",
                    "New versions available: MODBUS 7.01.02.001",
                    "Beta versions installed: SIEMENS 2.05.00.000" }, banners);
                Assert.Equal(Color.Black, form.Controls["downloadLabel"].ForeColor);
                // The count covers all five drivers the portal lists, while the banners hold only
                // four rows.
                Assert.Equal("The driver portal lists 5 drivers.", form.Controls["downloadLabel"].Text);
                Assert.True(form.Controls["downloadDriversButton"].Visible);
            }
        }

        [Fact]
        public void ProceedWarnsWithNothingTickedThenDownloadsTheTickedDriversAndOpensTheFolder()
        {
            string downloads = Path.Combine(Environment.CurrentDirectory, "proceed");
            // Deleting the folder first leaves no earlier MODBUS.pkg for the download to replace.
            if (Directory.Exists(downloads))
            {
                Directory.Delete(downloads, true);
            }
            AppSettingsManager.GetInstance().SetValue("DownloadDriverLocation", downloads);
            using (DriverUpdateForm form = scan("demo", "demo-password"))
            using (Dialogs dialogs = new Dialogs(answerDownloadDialogs))
            {
                Button proceed = (Button)form.Controls["downloadDriversButton"];
                // With nothing ticked, the first click only shows the warning, which
                // answerDownloadDialogs closes because it has no Open Folder button.
                proceed.PerformClick();
                DriverDescriptionUserControl modbus = form.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>()
                    .SelectMany(banner => banner.Controls.OfType<DriverDescriptionUserControl>()).Single(row => row.DriverDetails.Name == "MODBUS");
                ((CheckBox)modbus.Controls["selectedCheckBox"]).Checked = true;
                proceed.PerformClick();
                Assert.Equal("Select the drivers to download.", Dialogs.Text(dialogs.Opened[0]));
                // After the warning, the estimate opens first and then the progress dialog.
                Assert.Equal(new[] { typeof(DownloadEstimateForm), typeof(DownloadDriverProgressForm) }, dialogs.Opened.Skip(1).Select(dialog => dialog.GetType()));
                Assert.Equal("Driver package stand-in: MODBUS 7.01.02.003\n", File.ReadAllText(Path.Combine(downloads, "MODBUS.pkg")));
                // A finished download removes the resume file and clears the panel.
                Assert.False(File.Exists(Path.Combine(Environment.CurrentDirectory, DownLoadDriver.DownLoadProgressFileName)));
                Assert.Empty(form.Controls["driverDescriptionsPanel"].Controls);
            }
        }

        [Fact]
        public void CancelDuringADownloadLeavesTheClosedDialogAloneKeepsTheListAndTheNextStartOffersItsDrivers()
        {
            string downloads = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "cancel")).FullName;
            // Because an ALLENBRADLEY.pkg already exists, the download shows the replace prompt,
            // which the handler uses to hold the worker.
            File.WriteAllText(Path.Combine(downloads, "ALLENBRADLEY.pkg"), "An earlier download\n");
            AppSettingsManager.GetInstance().SetValue("DownloadDriverLocation", downloads);
            // Exceptions that end any thread are gathered here and must stay empty.
            List<object> unhandled = new List<object>();
            UnhandledExceptionEventHandler watch = (sender, e) => unhandled.Add(e.ExceptionObject);
            AppDomain.CurrentDomain.UnhandledException += watch;
            // held signals that the worker is parked, and release lets it go on.
            ManualResetEvent held = new ManualResetEvent(false), release = new ManualResetEvent(false);
            Thread worker = null;
            try
            {
                using (DriverUpdateForm form = scan("demo", "demo-password"))
                using (Dialogs dialogs = new Dialogs(dialog => cancelWhileTheReplacePromptHoldsTheWorker(dialog, held, release, thread => worker = thread)))
                {
                    var rows = form.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>().SelectMany(banner => banner.Controls.OfType<DriverDescriptionUserControl>());
                    foreach (DriverDescriptionUserControl row in rows.Where(row => row.DriverDetails.Name == "ALLENBRADLEY" || row.DriverDetails.Name == "MODBUS"))
                    {
                        ((CheckBox)row.Controls["selectedCheckBox"]).Checked = true;
                    }
                    ((Button)form.Controls["downloadDriversButton"]).PerformClick();
                    // The progress dialog has closed: only now may the aborted worker go on.
                    release.Set();
                    // The worker must end within ten seconds of its release.
                    Assert.True(worker.Join(10000));
                    Assert.Empty(unhandled);
                    // rows is a lazy query, so it counts the panel's rows now: cancelling leaves
                    // all four in place.
                    Assert.Equal(4, rows.Count());
                }
                // A new window reads the list kept by the cancel: the two ticked drivers, still
                // selected, and the saved description. Reading it deletes the file.
                using (DriverUpdateForm next = new DriverUpdateForm())
                {
                    var rows = next.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>().SelectMany(banner => banner.Controls.OfType<DriverDescriptionUserControl>());
                    Assert.Equal(new[] { "ALLENBRADLEY", "MODBUS" }, rows.Select(row => row.DriverDetails.Name));
                    Assert.All(rows, row => Assert.True(row.DriverSelected));
                    Assert.StartsWith("The driver download was interrupted.", next.Controls["downloadLabel"].Text);
                    Assert.False(File.Exists(Path.Combine(Environment.CurrentDirectory, DownLoadDriver.DownLoadProgressFileName)));
                }
            }
            finally
            {
                // Set again here so a failure before the release cannot leave the worker waiting
                // forever.
                release.Set();
                // The abort ended the replace prompt's modal loop but left the prompt among the open forms.
                foreach (FileReplaceForm prompt in Application.OpenForms.OfType<FileReplaceForm>().ToArray())
                {
                    prompt.Dispose();
                }
                // The handler is removed because the AppDomain event is shared by every test.
                AppDomain.CurrentDomain.UnhandledException -= watch;
            }
        }

        [Fact]
        public void ClosingTheProgressDialogDuringADownloadStopsItAsCancelDoesAndTheNextStartOffersItsDriver()
        {
            AppSettingsManager.GetInstance().SetValue("DownloadDriverLocation", Path.Combine(Environment.CurrentDirectory, "close"));
            List<object> unhandled = new List<object>();
            UnhandledExceptionEventHandler watch = (sender, e) => unhandled.Add(e.ExceptionObject);
            AppDomain.CurrentDomain.UnhandledException += watch;
            // The package download goes to a listener that never answers, so it is still running when the dialog closes.
            TcpListener stall = new TcpListener(IPAddress.Loopback, 0);
            stall.Start();
            // The default proxy is process-wide, so it is restored in the finally block.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            Thread worker = null;
            try
            {
                using (DriverUpdateForm form = scan("demo", "demo-password"))
                {
                    // The proxy is set only after the scan, so the list download went direct and
                    // only the package request reaches the silent listener.
                    WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)stall.LocalEndpoint).Port);
                    using (Dialogs dialogs = new Dialogs(dialog => closeOnceTheDownloadStalls(dialog, stall, thread => worker = thread)))
                    {
                        DriverDescriptionUserControl modbus = form.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>()
                            .SelectMany(banner => banner.Controls.OfType<DriverDescriptionUserControl>()).Single(row => row.DriverDetails.Name == "MODBUS");
                        ((CheckBox)modbus.Controls["selectedCheckBox"]).Checked = true;
                        ((Button)form.Controls["downloadDriversButton"]).PerformClick();
                    }
                    // The handler has captured the worker, which must end within ten seconds after
                    // the close.
                    Assert.True(worker.Join(10000));
                    // Long enough for the progress timer to tick once more.
                    Thread.Sleep(1000);
                    Assert.Empty(unhandled);
                    // After the close, the download button is offered again.
                    Assert.True(form.Controls["downloadDriversButton"].Visible);
                }
                using (DriverUpdateForm next = new DriverUpdateForm())
                {
                    var rows = next.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>().SelectMany(banner => banner.Controls.OfType<DriverDescriptionUserControl>());
                    // The next start offers only the driver that was being downloaded.
                    Assert.Equal(new[] { "MODBUS" }, rows.Select(row => row.DriverDetails.Name));
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                // Stopping the listener closes its socket, including any pending connection.
                stall.Stop();
                AppDomain.CurrentDomain.UnhandledException -= watch;
            }
        }

        /// <summary>OK to the estimate; once the download has reached the stalled listener, the progress dialog is closed as by its title bar.</summary>
        private static void closeOnceTheDownloadStalls(Form dialog, TcpListener stall, Action<Thread> worker)
        {
            if (dialog is DownloadEstimateForm)
            {
                dialog.DialogResult = DialogResult.OK;
            }
            else if (dialog is DownloadDriverProgressForm)
            {
                // A Windows Forms timer ticks on the UI thread, so it can close the dialog
                // directly. It checks every 100 ms whether the proxied request has connected.
                System.Windows.Forms.Timer wait = new System.Windows.Forms.Timer();
                wait.Interval = 100;
                wait.Tick += delegate
                {
                    if (stall.Pending())
                    {
                        wait.Dispose();
                        // The worker is read from the dialog's private downloadThread field. If
                        // the field is renamed, GetField returns null and this line throws.
                        worker((Thread)typeof(DownloadDriverProgressForm).GetField("downloadThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));
                        // Close acts like the title bar's close button, not like Cancel.
                        dialog.Close();
                    }
                };
                wait.Start();
            }
        }

        /// <summary>
        /// OK to the estimate. When the worker shows the replace prompt, it is held in a finally block, where an
        /// abort waits too, and the progress dialog's Cancel is clicked.
        /// </summary>
        private static void cancelWhileTheReplacePromptHoldsTheWorker(Form dialog, ManualResetEvent held, ManualResetEvent release, Action<Thread> worker)
        {
            if (dialog is DownloadEstimateForm)
            {
                dialog.DialogResult = DialogResult.OK;
            }
            else if (dialog is FileReplaceForm)
            {
                // BeginInvoke queues the delegate onto the prompt's own thread, so
                // Thread.CurrentThread inside it is the thread that showed the prompt. Waiting in
                // a finally block holds that thread even through a thread abort until release is
                // set.
                dialog.BeginInvoke(new MethodInvoker(delegate
                {
                    worker(Thread.CurrentThread);
                    try
                    {
                        held.Set();
                    }
                    finally
                    {
                        release.WaitOne();
                    }
                }));
                // Waits up to ten seconds for the worker to be parked before clicking Cancel on
                // the progress dialog.
                Assert.True(held.WaitOne(10000));
                Dialogs.Click(Application.OpenForms.OfType<DownloadDriverProgressForm>().Single().Controls["cancelButton"]);
            }
        }

        /// <summary>OK to the estimate; Open Folder once the progress dialog has downloaded; closes the rest.</summary>
        private static void answerDownloadDialogs(Form dialog)
        {
            // The as cast gives null for any form without an Open Folder button.
            Button openFolder = dialog.Controls["openFolderButton"] as Button;
            if (dialog is DownloadEstimateForm)
            {
                dialog.DialogResult = DialogResult.OK;
            }
            else if (openFolder == null)
            {
                // Any other form, such as the warning, is simply closed.
                dialog.Close();
            }
            else if (openFolder.Enabled)
            {
                openFolder.PerformClick();
            }
            else
            {
                // If the download is still running, Open Folder is clicked as soon as the dialog
                // enables it.
                openFolder.EnabledChanged += delegate { openFolder.PerformClick(); };
            }
        }

        [Fact]
        public void ScanPcWithAWrongPasswordShowsThePortalsRefusalInRed()
        {
            // A refused login shows the portal's text in red and adds no banners.
            using (DriverUpdateForm form = scan("demo", "wrong"))
            {
                Assert.Equal(Color.Red, form.Controls["downloadLabel"].ForeColor);
                Assert.Equal("The login name or password is not correct.", form.Controls["downloadLabel"].Text);
                Assert.Empty(form.Controls["driverDescriptionsPanel"].Controls);
            }
        }

        [Fact]
        public void InstallIsFoundThroughTheRegistryAndItsIniAndRemembered()
        {
            AppSettingsManager settings = AppSettingsManager.GetInstance();
            // Clearing the remembered path forces the lookup through the registry and the INI, and
            // the result is written back to settings.
            settings.SetValue("TorlerenInstall", string.Empty);
            string path = DriverFileInformation.TorlerenInstallPath();
            Assert.EndsWith(@"install\bin", path);
            Assert.True(File.Exists(Path.Combine(path, "torleren32.exe")));
            Assert.Equal(path, settings.GetValue("TorlerenInstall"));
        }

        [Fact]
        public void DatabaseReaderReadsTheTagsAndReportsAMissingFolderOrTable()
        {
            DataSet protdir = new DatabaseReader(DriverFileInformation.TorlerenInstallPath()).ReadDataSet();
            // The tags come back in this order from the installation's table.
            Assert.Equal(new[] { "MODBUS1", "OMRON", "SIEMENS2" }, protdir.Tables[0].Rows.Cast<DataRow>().Select(row => (string)row["Tag"]));

            string empty = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "empty")).FullName;
            // A folder that does not exist is rejected by the constructor. A folder without the
            // table fails only in ReadDataSet, with a plain Exception whose message names PROTDIR.
            ArgumentException missing = Assert.Throws<ArgumentException>(() => new DatabaseReader(Path.Combine(empty, "missing")));
            Assert.Equal("The Torleren SCADA installation folder could not be found.", missing.Message);
            Exception noTable = Assert.Throws<Exception>(() => new DatabaseReader(empty).ReadDataSet());
            Assert.StartsWith("The Torleren SCADA driver database could not be read.\n", noTable.Message);
            Assert.Contains("PROTDIR", noTable.Message);
        }

        [Fact]
        public void DriversToBeUpgradedGivesEachVersionDifference()
        {
            string[] namesAndVersions = { "ABB 1.02.00.010", "MODBUS v7.01.02.003", "OMRON 3.00.00.005", "SIEMENS 2.04.00.000" };
            DriverDetailsCollection details = new DriverDetailsCollection();
            details.DriverDetails = namesAndVersions.Select(text => text.Split(' ')).Select(driver => new DriverInformation { Name = driver[0], Version = driver[1] }).ToArray();
            DataSet protdir = new DatabaseReader(DriverFileInformation.TorlerenInstallPath()).ReadDataSet();
            DriverFileInformation.DriversToBeUpgraded(protdir, details);
            Assert.Equal(new[] { VersionDifference.NotInstalled, VersionDifference.RemoteIsLatest, VersionDifference.LocalIsLatest, VersionDifference.LocalIsBeta },
                details.DriverDetails.Select(driver => driver.Difference).ToArray());
            Assert.Equal(new[] { null, "7.01.02.001", "3.00.00.005", "2.05.00.000" }, details.DriverDetails.Select(driver => driver.LocalVersion));
        }
    }
}
