/*
 * Finds the directory of the installed product's binaries and compares the versions of its
 * installed DLLs with the versions offered for download. A cached path in the settings comes
 * first. If it is empty, the code searches the registry: the newer install layout through an INI
 * file, then the older InstallDir values, then a help-file entry. A path found this way is written
 * back to the settings in memory. DriversToBeUpgraded uses this path to set Difference on each
 * DriverInformation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Data;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Text;

namespace Torleren.DownloadDriverUtilities
{
	public class DriverFileInformation
	{
		private const string helpPath = @"Software\Microsoft\Windows\Help";
		private const string torlerenKey = "Torleren.hlp";
		private const string torlerenRegPath = @"Software\Torleren\Torleren HMI/SCADA";
		private const string installPathValueName = "InstallDir";
		/// <summary>
		/// The pattern has no anchors, so any subkey name with digits, a dot and digits anywhere in
		/// it matches, such as "7.10".
		/// </summary>
		private const string versionFormat = @"\d+\.\d+";

		private const string torlerenRegPath710 = @"Software\Torleren\SCADA Installs";
		private const string torlerenExeName = @"torleren32.exe";
		
		private FileInfo[] infos;

		private static ResourceManager resourceManager = new ResourceManager("Torleren.DownloadDriverUtilities.Resources.Strings", typeof(DriverFileInformation).Assembly);
		
		/// <summary>
		/// The Win32 INI reader. It copies the value of the given key in the given section into the
		/// buffer, or copies the default when the key is missing.
		/// </summary>
		[DllImport("kernel32")]
        private static extern int GetPrivateProfileString( string section, 
															string key,
															string def,
															StringBuilder retVal, 
															int size, 
															string filePath);

		public DriverFileInformation(FileInfo[] infos)
		{
			this.infos = infos;
		}

		public static string TorlerenInstallPath()
		{
			AppSettingsManager settingsManager = AppSettingsManager.GetInstance();
			string installPath = settingsManager.GetValue("TorlerenInstall",string.Empty);
			
			// Check if we were able to retrieve a torleren install path
			if (installPath.Length == 0)
			{
				// Search the local machine registry for a torleren install path
				installPath = FindTorlerenInstallPath();
				
				// Check if we were able to retrieve a torleren install path
				// and write to the AppSettingsManager object
				if (!String.IsNullOrEmpty(installPath))
				{
				    settingsManager.SetValue("TorlerenInstall",installPath);    
				} 
			}
			
			// A non-empty path gets "bin" appended unless it already ends in \bin or \bin\, in any
			// case. For example, "C:\App" and "C:\App\" both become "C:\App\bin", and "C:\App\BIN"
			// stays as it is.
			if (installPath.Length!=0 && 
				!installPath.EndsWith(@"\bin",true,null) && 
				!installPath.EndsWith(@"\bin\",true,null))
			{
				if(installPath.EndsWith(@"\"))
				{
					installPath += @"bin";
				}					
				else
				{
					installPath += @"\bin";
				}
			}

			return installPath;
		}

		private static VersionDifference CompareVersionPart(int currentVersionPart, int downloadVersionPart)
		{
			// Equal parts also give LocalIsLatest. That is the only result that lets
			// CompareVersions go on to the next part.
			VersionDifference result = VersionDifference.LocalIsLatest;

			if (currentVersionPart < downloadVersionPart)
			{
				result = VersionDifference.RemoteIsLatest;
			}
			else if (currentVersionPart > downloadVersionPart)
			{
				result = VersionDifference.LocalIsBeta;
			}

			return result;
		}

		private static VersionDifference CompareVersions(FileVersionInfo currentVersion, string downloadVersion)
		{
			int indx = downloadVersion.IndexOfAny("1234567890".ToCharArray());
			
			if (indx < 0)
			{
				throw new Exception(resourceManager.GetString("FileVersionError"));
			}
			
			if (indx > 0)
			{
				downloadVersion = downloadVersion.Substring(indx);
			}

			string[] verParts = downloadVersion.Split(new char[]{'.'});

			if (verParts.Length != 4)
			{
				throw new Exception(resourceManager.GetString("FileVersionError"));
			}
							
			int majorVersion = int.Parse(verParts[0]);
			VersionDifference result = CompareVersionPart(currentVersion.FileMajorPart,majorVersion);
			if (result == VersionDifference.LocalIsLatest)
			{
				//compare minor version
				int minorVersion = int.Parse(verParts[1]);
				result = CompareVersionPart(currentVersion.FileMinorPart,minorVersion);
				if (result == VersionDifference.LocalIsLatest)
				{
					//compare build number
					int buildNumber = int.Parse(verParts[2]);
					result = CompareVersionPart(currentVersion.FileBuildPart,buildNumber);
					if (result == VersionDifference.LocalIsLatest)
					{
						//compare private part
						int privatePart = int.Parse(verParts[3]);
						result = CompareVersionPart(currentVersion.FilePrivatePart,privatePart);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Reads a file name list from the Protection Directory File and compares those installed
		/// file versions with the versions in the protection directory file.
		/// </summary>
		/// <param name="protdir"></param>
		/// <param name="details"></param>
		public static void DriversToBeUpgraded(DataSet protdir,DriverDetailsCollection details)
		{
			string torlerenDir = TorlerenInstallPath();
			
			if (torlerenDir.Length==0)
			{
				throw new Exception(resourceManager.GetString("InstallPathError"));
			}

			foreach (DriverInformation info in details.DriverDetails)
			{
				// Each entry starts as NotInstalled. It stays that way if no row names it or if
				// its DLL is missing.
				info.Difference = VersionDifference.NotInstalled;
			}

			foreach (DataRow row in protdir.Tables[0].Rows)
			{
				// The trailing digits of the Tag value are removed, so "MODBUS32" becomes
				// "MODBUS". The result must match info.Name exactly, including case.
				string rawFileName = stripFileName((string)row["Tag"]);

				foreach (DriverInformation info in details.DriverDetails)
				{
					if (rawFileName == info.Name)
					{
						string fileName = Path.Combine(torlerenDir,rawFileName);
                        // The name gets a .dll extension, which replaces any extension it already
                        // has. For example, "MODBUS" becomes "<bin dir>\MODBUS.dll".
                        fileName = Path.ChangeExtension(fileName, ".dll");

						if (!File.Exists(fileName))
						{
							// The missing file leaves the entry as NotInstalled and ends the
							// search for this row.
							break;			
						}

						FileVersionInfo currentVersion = FileVersionInfo.GetVersionInfo(fileName);
						info.LocalVersion = string.Format("{0}.{1:0#}.{2:0#}.{3:00#}",  currentVersion.FileMajorPart,
							currentVersion.FileMinorPart,
							currentVersion.FileBuildPart,
							currentVersion.FilePrivatePart);

						try
						{
							info.Difference = CompareVersions(currentVersion,info.Version);
						}
						catch
						{
							// A download version that cannot be parsed counts as LocalIsLatest, so
							// the driver is treated as up to date.
							info.Difference = VersionDifference.LocalIsLatest;
						}

						break;
					}
				}
			}
		}

		private static string stripFileName(string fileName)
		{
			// Digits are removed one at a time from the end until the last character is not a
			// digit. The name must contain a character other than a digit, because an empty string
			// cannot be indexed at Length-1.
			if (char.IsNumber(fileName[fileName.Length-1]))
			{
				fileName = fileName.Remove(fileName.Length -1, 1);
				return stripFileName(fileName);
			}
			return fileName;
			
		}
		
		public static string IniReadValue(string path, string Section, string Key)
		{			
			StringBuilder temp = new StringBuilder(255);
			// The buffer holds 255 characters, and longer values are cut off. A missing section or
			// key gives an empty string.
			GetPrivateProfileString(Section, Key, "", temp, 255, path);
			return temp.ToString();
		}

		/// <summary>
		/// Looks for installed Torleren version 7.10 and above
		/// </summary>
		/// <returns></returns>
		private static string FindTorleren710InstallPath()
		{
			string result = String.Empty;

			try
			{
				// Each version subkey matching the pattern is checked, and then every build under
				// it. The first build whose INI "Bin" entry in the CtEdit section names a folder
				// containing the executable is returned. Any exception along the way, including
				// one from a missing registry key, gives an empty result.
				using (var products = Registry.LocalMachine.OpenSubKey(torlerenRegPath710))
				{
					foreach (var version in products.GetSubKeyNames())
					{
						if (!Regex.IsMatch(version, versionFormat))
							continue;

						using (var versionKey = products.OpenSubKey(version))
						{
							foreach (var build in versionKey.GetSubKeyNames())
							{
								using (var buildKey = versionKey.OpenSubKey(build))
								{
									string iniPath = buildKey.GetValue("DefaultINIPath") as string;
									result = IniReadValue(iniPath, "CtEdit", "Bin");

									if (!String.IsNullOrEmpty(result) && File.Exists(Path.Combine(result, torlerenExeName)))
									{
										return result;
									}

									result = "";
								}
							}
						}
					}
				}
			}
			catch
			{
				result = String.Empty;
			}

			return result;
		}

		/// <summary>
		/// Looks for installed Torleren version 7.00 and below
		/// </summary>
		/// <returns></returns>
		private static string FindTorlerenInstallPath610()
		{
			string result = string.Empty;

			try
			{
				// Open the registry to find the Torleren HMI/SCADA subkey
				using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(torlerenRegPath))
				{
					// Look through all subkeys for matching versions
					foreach (string subKey in regKey.GetSubKeyNames())
					{
						// This loop does not stop at the first match. The last matching subkey in
						// enumeration order that contains bin\torleren32.exe decides the result.
						if (Regex.IsMatch(subKey, versionFormat))
						{
							RegistryKey versionKey = regKey.OpenSubKey(subKey);
							string dest = (string)versionKey.GetValue(installPathValueName);
							versionKey.Close();
							if (!String.IsNullOrEmpty(dest) && File.Exists(Path.Combine(dest, @"bin/torleren32.exe")))
							{
								result = Path.Combine(dest, @"bin");
							}
						}
					}
				}
			}
			catch
			{
				result = String.Empty;
			}
			
			return result;
		}

		private static string FindTorlerenInstallPath()
		{
			// The newer layout is tried first, then the older one, then the help entry. Each later
			// source is used only when the earlier ones returned null or an empty string.
			string result = FindTorleren710InstallPath();

			if (String.IsNullOrEmpty(result))
			{
				result = FindTorlerenInstallPath610();
			}

			// Try and retrieve the help registry value
			if (String.IsNullOrEmpty(result))
			{
				using (RegistryKey helpKey = Registry.LocalMachine.OpenSubKey(helpPath))
				{
					if (helpKey != null)
					{
						// The help entry is returned unchanged, and TorlerenInstallPath appends
						// bin to it.
						result = (String)helpKey.GetValue(torlerenKey, String.Empty);
					}
				}
			}

			return result;
		}
	}
}
