/*
 * Tests what a new main window does with a resume file left in the working directory. An
 * unreadable file is reported in a message, then deleted, and the panel stays empty. A file left
 * by a cancelled download fills the panel with banners. startAfterCancel writes such a file: it
 * builds a driver list, cancels the download before the first driver and then opens a new window
 * that reads the file back. Dialogs gathers the forms opened while it is in scope in its Opened
 * list, and its Click and Text helpers drive and read them.
 */
using System;
using System.IO;
using System.Linq;
using Torleren.DownloadDriverUtilities;
using Xunit;

namespace DriverDownload.Tests
{
    public class DownloadTests
    {
        /// <summary>A download of these drivers cancelled before its first one, then the next start of the program.</summary>
        private static DriverUpdateForm startAfterCancel(params string[] namesAndDifferences)
        {
            DriverDetailsCollection details = new DriverDetailsCollection();
            details.DownloadDescription = "The driver download was interrupted.";
            details.DriverDetails = namesAndDifferences.Select(text => text.Split(' ')).Select(driver => new DriverInformation {
                Name = driver[0], Difference = (VersionDifference)Enum.Parse(typeof(VersionDifference), driver[1]) }).ToArray();
            // Points the shared settings at a downloads folder under the working directory for
            // this run.
            AppSettingsManager.GetInstance().SetValue("DownloadDriverLocation", Path.Combine(Environment.CurrentDirectory, "downloads"));
            DownLoadDriver download = new DownLoadDriver(details);
            // Setting the flag before DownLoadDrivers stops the run before its first driver, so
            // the list is left as a resume file for the new window to read.
            download.DownLoadCancelled = true;
            download.DownLoadDrivers();
            return new DriverUpdateForm();
        }

        [Fact]
        public void AnUnreadableResumeFileIsReportedAndRemovedAndTheWindowStartsEmpty()
        {
            string resume = Path.Combine(Environment.CurrentDirectory, DownLoadDriver.DownLoadProgressFileName);
            // An unclosed start tag cannot be parsed as the expected document.
            File.WriteAllText(resume, "<DriverDetailsCollection");
            try
            {
                using (Dialogs dialogs = new Dialogs())
                using (DriverUpdateForm form = new DriverUpdateForm())
                {
                    // The form is only constructed, never shown, so the message comes from the
                    // constructor.
                    Assert.StartsWith("The driver list could not be read.\nScan PC again", Dialogs.Text(dialogs.Opened.Single()));
                    Assert.False(File.Exists(resume));
                    Assert.Empty(form.Controls["driverDescriptionsPanel"].Controls);
                }
            }
            finally
            {
                // Left behind, it would stop every later start at the message.
                File.Delete(resume);
            }
        }

        [Fact]
        public void BannerHeadingCollapsesAndExpandsItsGroupAndTheFormMovesWhatLiesBelow()
        {
            using (DriverUpdateForm form = startAfterCancel("ABB NotInstalled", "ALLENBRADLEY NotInstalled", "MODBUS RemoteIsLatest"))
            {
                BannerUserControl[] banners = form.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>().ToArray();
                // The first banner is a 20-pixel heading plus two 56-pixel rows for ABB and
                // ALLENBRADLEY, so the second banner starts at 20 + 112 = 132.
                Assert.Equal(20 + 2 * 56, banners[1].Top);
                ExpandEventArgs expanded = null;
                // Keeps the latest event arguments so each click can be checked.
                banners[0].Expanded += (sender, e) => expanded = e;

                // The heading is the banner's first child. Clicking it collapses the group from
                // 132 to 20 pixels, and the form moves the next banner up to 20.
                Dialogs.Click(banners[0].Controls[0]);
                Assert.Equal(new[] { 20 + 2 * 56, 20 }, new[] { expanded.OldHeight, expanded.NewHeight });
                Assert.Equal(20, banners[0].Height);
                Assert.Equal(20, banners[1].Top);

                // A second click restores the full 132 pixels and moves the next banner back down.
                Dialogs.Click(banners[0].Controls[0]);
                Assert.Equal(new[] { 20, 20 + 2 * 56 }, new[] { expanded.OldHeight, expanded.NewHeight });
                Assert.Equal(20 + 2 * 56, banners[1].Top);
            }
        }
    }
}
