/*
 * Checks the main window's title, button, label and two menus. It also checks that the account
 * dialog rejects empty fields and stores both fields encrypted, the wording of the download
 * estimate, and how the list download dialog handles a failed request. Clicks that open forms run
 * inside a Dialogs scope, which keeps the opened forms in order so their types and texts can be
 * asserted afterwards. The account test reads the shared AppSettingsManager instance and decrypts
 * the stored values with Encryption.DecryptData.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Torleren.DownloadDriverUtilities;
using Xunit;

namespace DriverDownload.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowShowsItsTextsAndMenusAboutEditAccountAndExit()
        {
            DriverUpdateForm form = new DriverUpdateForm();
            form.Show();
            Assert.Equal("Torleren Driver Update", form.Text);
            Assert.Equal("Scan PC", form.Controls["checkUpdatesButton"].Text);
            Assert.StartsWith("Scan PC compares", form.Controls["descriptionLabel"].Text);
            // The window uses a classic MainMenu with exactly two top-level items.
            Assert.Equal(new[] { "&File", "&Help" }, form.Menu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
            using (Dialogs dialogs = new Dialogs())
            {
                // Help's first item opens the about box and File's first item opens the account
                // dialog, so Opened holds them at indexes 0 and 1.
                form.Menu.MenuItems[1].MenuItems[0].PerformClick();
                form.Menu.MenuItems[0].MenuItems[0].PerformClick();
                // The about box shows the version of the assembly that contains AboutBox.
                Assert.Equal("Version " + typeof(AboutBox).Assembly.GetName().Version, dialogs.Opened[0].Controls["versionLabel"].Text);
                Assert.IsType<EnterUserAccount>(dialogs.Opened[1]);
            }
            // File's second item closes the window, which disposes it.
            form.Menu.MenuItems[0].MenuItems[1].PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void AccountDialogWarnsOfAnEmptyFieldAndRemembersTheAccountEncrypted()
        {
            using (EnterUserAccount dialog = new EnterUserAccount())
            using (Dialogs dialogs = new Dialogs())
            {
                dialog.Show();
                Button ok = (Button)dialog.Controls["okButton"];
                // Each OK press reports only the first empty field. The first press, with both
                // fields empty, asks for the login name; the second, with a name set, asks for the
                // password.
                ok.PerformClick();
                dialog.UserName = "demo";
                ok.PerformClick();
                Assert.Equal(new[] { "Please enter your login name.", "Please enter your password." }, dialogs.Opened.Select(Dialogs.Text));
                // While a field is missing, the dialog does not end with OK.
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
                dialog.UserPassword = "demo-password";
                ((CheckBox)dialog.Controls["saveToLocalCheckBox"]).Checked = true;
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            AppSettingsManager settings = AppSettingsManager.GetInstance();
            // Modified is false afterwards, so the dialog saved the settings itself.
            Assert.False(settings.Modified);
            // The stored password is not the plain text, yet decrypting each stored value gives
            // back what was typed.
            Assert.NotEqual("demo-password", settings.GetValue("UserPassword"));
            Assert.Equal("demo", Torleren.Security.Encryption.DecryptData(settings.GetValue("UserName")));
            Assert.Equal("demo-password", Torleren.Security.Encryption.DecryptData(settings.GetValue("UserPassword")));
        }

        [Fact]
        public void EstimateShowsTheTotalSizeAndTheDownloadTime()
        {
            using (DownloadEstimateForm form = new DownloadEstimateForm(250000))
            {
                // 250,000 bytes are 2,000,000 bits, which take 2 seconds at 1,000,000 bits per
                // second and are shown as 00:00:02.
                Assert.Equal("The selected drivers total 250,000 bytes.\nEstimated download time at 1 Mbit/s: 00:00:02.", form.Controls["estimateLabel"].Text);
            }
        }

        [Fact]
        public void ListDownloadShowsAnErrorAndClosesWithAbort()
        {
            string file = Path.Combine(Environment.CurrentDirectory, "list.xml");
            Uri missing = new Uri("http://www.drivers-portal.example/forum/attachments/0.attach");
            // Every other form, such as the error message, is closed as soon as it opens so
            // ShowDialog can return. The list dialog itself is left to run.
            using (Dialogs dialogs = new Dialogs(form => { if (!(form is DownloadListProgressForm)) form.Close(); }))
            using (DownloadListProgressForm form = new DownloadListProgressForm(missing, file))
            {
                // After a failed request the dialog ends with Abort, and the last message names
                // the 404 status.
                Assert.Equal(DialogResult.Abort, form.ShowDialog());
                Assert.Contains("404", Dialogs.Text(dialogs.Opened.Last()));
            }
        }
    }
}
