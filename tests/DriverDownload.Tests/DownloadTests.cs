using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Torleren.DownloadDriverUtilities;
using Xunit;

namespace DriverDownload.Tests
{
    public class DownloadTests
    {
        private static DriverDetailsCollection drivers(params string[] nameReferenceAndDifference)
        {
            DriverDetailsCollection details = new DriverDetailsCollection();
            details.DownloadDescription = "The driver download was interrupted.";
            details.DriverDetails = nameReferenceAndDifference.Select(text => text.Split(' ')).Select(driver => new DriverInformation {
                Name = driver[0], Reference = driver[1], Difference = (VersionDifference)Enum.Parse(typeof(VersionDifference), driver[2]),
                FileName = driver[0] + ".pkg", FileSize = "44" }).ToArray();
            string downloads = Path.Combine(Environment.CurrentDirectory, "downloads");
            if (Directory.Exists(downloads))
            {
                Directory.Delete(downloads, true);
            }
            AppSettingsManager.GetInstance().SetValue("DownloadDriverLocation", downloads);
            return details;
        }

        /// <summary>A download cancelled before its first driver, then the next start of the program.</summary>
        private static DriverUpdateForm startAfterCancel(DriverDetailsCollection details)
        {
            DownLoadDriver download = new DownLoadDriver(details);
            download.DownLoadCancelled = true;
            download.DownLoadDrivers();
            return new DriverUpdateForm();
        }

        [Fact]
        public void DownloadSavesThePackagesAndClearsItsProgressFile()
        {
            DownLoadDriver download = new DownLoadDriver(drivers("MODBUS 1041 RemoteIsLatest", "ABB 1038 NotInstalled"));
            download.DownLoadDrivers();
            Assert.True(download.DownLoadComplete);
            Assert.False(File.Exists(Path.Combine(Environment.CurrentDirectory, DownLoadDriver.DownLoadProgressFileName)));
            string downloads = Path.Combine(Environment.CurrentDirectory, "downloads");
            Assert.Equal("Driver package stand-in: MODBUS 7.01.02.003\n", File.ReadAllText(Path.Combine(downloads, "MODBUS.pkg")));
            Assert.Equal("Driver package stand-in: ABB 1.02.00.010\n", File.ReadAllText(Path.Combine(downloads, "ABB.pkg")));
        }

        [Fact]
        public void NextStartOffersTheDriversOfACancelledDownloadSelected()
        {
            using (DriverUpdateForm form = startAfterCancel(drivers("MODBUS 1041 RemoteIsLatest", "ABB 1038 NotInstalled")))
            {
                var rows = form.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>().SelectMany(banner => banner.Controls.OfType<DriverDescriptionUserControl>());
                Assert.Equal(new[] { "ABB", "MODBUS" }, rows.Select(row => row.DriverDetails.Name));
                Assert.All(rows, row => Assert.True(row.DriverSelected));
                Assert.Equal("The driver download was interrupted.", form.Controls["downloadLabel"].Text);
                Assert.False(File.Exists(Path.Combine(Environment.CurrentDirectory, DownLoadDriver.DownLoadProgressFileName)));
            }
        }

        [Fact]
        public void BannerHeadingCollapsesAndExpandsItsGroupAndTheFormMovesWhatLiesBelow()
        {
            using (DriverUpdateForm form = startAfterCancel(drivers("ABB 1038 NotInstalled", "ALLENBRADLEY 1040 NotInstalled", "MODBUS 1041 RemoteIsLatest")))
            {
                BannerUserControl[] banners = form.Controls["driverDescriptionsPanel"].Controls.OfType<BannerUserControl>().ToArray();
                Assert.Equal(20 + 2 * 56, banners[1].Top);
                ExpandEventArgs expanded = null;
                banners[0].Expanded += (sender, e) => expanded = e;

                Dialogs.Click(banners[0].Controls[0]);
                Assert.Equal(new[] { 20 + 2 * 56, 20 }, new[] { expanded.OldHeight, expanded.NewHeight });
                Assert.Equal(20, banners[0].Height);
                Assert.Equal(20, banners[1].Top);

                Dialogs.Click(banners[0].Controls[0]);
                Assert.Equal(new[] { 20, 20 + 2 * 56 }, new[] { expanded.OldHeight, expanded.NewHeight });
                Assert.Equal(20 + 2 * 56, banners[1].Top);
            }
        }
    }
}
