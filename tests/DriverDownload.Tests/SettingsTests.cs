/*
 * Exercises AppSettingsManager: the shared per-user instance from GetInstance, an instance bound
 * to an explicit file, list-valued settings and change tracking. Values are set, saved and read
 * back, and HasSettingChanged is checked before and after Save. The explicit-file test replaces
 * the private static instance field and puts the per-user instance back in a finally block, so
 * later tests still get it.
 */
using System;
using System.IO;
using System.Reflection;
using Torleren.DownloadDriverUtilities;
using Xunit;

namespace DriverDownload.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AValueWithACommaIsSavedAndReadBackByANewInstanceFromThePerUserFile()
        {
            AppSettingsManager settings = AppSettingsManager.GetInstance();
            // A value holding a comma is kept whole rather than split into a list.
            settings.SetValue("DownloadDriverLocation", "/data/drivers, new");
            Assert.Equal("/data/drivers, new", settings.GetValue("DownloadDriverLocation"));
            Assert.True(settings.HasSettingChanged("DownloadDriverLocation"));
            settings.Save();
            // HasSettingChanged compares with a new instance loaded from the saved file.
            Assert.False(settings.HasSettingChanged("DownloadDriverLocation"));
            // This overload also takes a default value, which goes unused because the setting
            // exists.
            Assert.Equal("/data/drivers, new", settings.GetValue("DownloadDriverLocation", string.Empty));
        }

        [Fact]
        public void AFileNotWrittenYetStartsFromTheProgramsConfigKeepsItsNameRejectsChangesAndIsSavedThere()
        {
            // The shared instance lives in a private static field, read here so it can be
            // restored.
            FieldInfo shared = typeof(AppSettingsManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            object perUser = shared.GetValue(null);
            string folder = Path.Combine(Environment.CurrentDirectory, "own-settings");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            string file = Path.Combine(folder, "DriverDownload.exe.config");
            try
            {
                // The folder does not exist yet, so the values start from the program's config
                // while FileName keeps the given path.
                AppSettingsManager settings = AppSettingsManager.GetInstance(file);
                Assert.Equal(file, settings.FileName);
                settings.SetValue("DisplayBetas", "Unchecked");
                // The same path returns the same instance.
                Assert.Same(settings, AppSettingsManager.GetInstance(file));
                settings.RejectChanges();
                // RejectChanges drops the unsaved value and goes back to the "Checked" loaded from
                // the program's config.
                Assert.Equal("Checked", settings.GetValue("DisplayBetas"));
                settings.SetValue("DisplayBetas", "Unchecked");
                settings.Save();
                // Save creates the file at that path with the changed value.
                Assert.Contains("\"DisplayBetas\" value=\"Unchecked\"", File.ReadAllText(file));
            }
            finally
            {
                shared.SetValue(null, perUser);
            }
        }

        [Fact]
        public void ListMethodsFindReplaceAndRemoveValuesWithCommas()
        {
            AppSettingsManager settings = AppSettingsManager.GetInstance();
            settings.SetValue("Folders", "a,b");
            // AddValue appends a second entry, and GetValues returns both with "a,b" left whole.
            settings.AddValue("Folders", "c");
            Assert.Equal(new object[] { "a,b", "c" }, settings.GetValues("Folders", typeof(string)));
            Assert.True(settings.ValueExists("Folders", "a,b"));
            settings.Replace("Folders", "a,b", "d,e");
            settings.RemoveValue("Folders", "c");
            // After the replace and the removal, one value, "d,e", remains.
            Assert.Equal("d,e", settings.GetValue("Folders"));
        }

        [Fact]
        public void GetValuesLeavesOutWhatItCannotConvert()
        {
            AppSettingsManager settings = AppSettingsManager.GetInstance();
            settings.AddValues("Numbers", new object[] { 1, "x", 3 });
            // "x" cannot be converted to int and is left out, while 1 and 3 keep their order.
            Assert.Equal(new object[] { 1, 3 }, settings.GetValues("Numbers", typeof(int)));
        }
    }
}
