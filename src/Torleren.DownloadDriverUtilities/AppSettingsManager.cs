using System;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Windows.Forms;

namespace Torleren.DownloadDriverUtilities
{
	/// <summary>
	/// Provides a wrapper class for the AppSettings section of an application's
	/// configuration file. 
	/// </summary>
	/// <remarks>
	/// AppSettingsManager works with .NET configuration files
	/// that have entries in an AppSettings section.  AppSettingsManager is capable
	/// of reading the AppSettings section of an already loaded configuration file,
	/// and doing in-memory modifications like adding new entries and deleting existing
	/// entries.  Finally, the AppSettingsManager can write the
	/// configuration file back to the disk.  If the configuration file was already
	/// loaded because it is the active application configuration file, it will not
	/// be updated if any changes are made to the configuration file from outside of
	/// the AppSettingsManager class.  You must reload the file manually in that case.
	/// </remarks>
	public class AppSettingsManager
	{
		/// <summary>
		/// An empty or null name means the per-user default file. When the file does not exist
		/// yet, the application's own config is loaded as the starting content. fileName is then
		/// pointed back at the file asked for, so Save writes there and never over the application
		/// config.
		/// </summary>
		protected AppSettingsManager(string fileName)
		{
			if (fileName == null || fileName.Length == 0)
			{
				fileName = defaultFileName;
			}	
			
			if (File.Exists(fileName))
			{
				try
				{
					load(fileName);
				}
				catch (Exception ex)
				{
					throw new ApplicationException("Unable to load the configuration file for the application.", ex);
				}
			}
			else
			{
				try
				{
					load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
					// This must follow load, because load sets fileName to the path it read.
					this.fileName = fileName;
				}
				catch(Exception ex)
				{
					throw new ApplicationException("Unable to load the configuration file for the application.", ex);
				}
			}


		}

		protected AppSettingsManager() : this(defaultFileName)
		{
		}

		static AppSettingsManager()
		{
			// The per-user file lives under the roaming ApplicationData folder, in
			// Torleren\DriverUpdate.
			defaultFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Torleren\\DriverUpdate\\DriverDownload.exe.config";
		}
		
		/// <summary>
		/// The finalizer writes any unsaved changes. Errors are swallowed inside Save, so
		/// finalization does not throw from here.
		/// </summary>
		~AppSettingsManager()
		{
			try
			{
				this.Save();
			}
			finally
			{
				this.xmlDocument=null;
			}
		}
		#region Properties
		/// <summary>
		/// Determines if the object has been modified.
		/// </summary>
		/// <remarks>
		/// Object is considered to be modified when an existing setting or
		/// setting's value is changed.  
		/// </remarks>
		public bool Modified
		{
			get
			{
				return modified;
			}
		}

		/// <summary>
		/// Gets the full path and file name of the configuration file the object
		/// manages.
		/// </summary>
		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets the instance of the AppSetting object for a file name.
		/// </summary>
		/// <param name="fileName">Name of the file that contains the AppSettings section to work with.</param>
		/// <returns>AppSettings object for the corresponding <see cref="fileName"/> parameter.</returns>
		/// <remarks>
		/// Subsequent calls to this method with the same fileName perameter will return the AppSettings 
		/// object created by the first call to this method.  If a new fileName is specified on a subsequent
		/// call to the method, a new AppSettings object is created and disregards the previous.
		/// </remarks>
		public static AppSettingsManager GetInstance(string fileName)
		{
				// One shared instance is kept. It is replaced whenever a different file name is
				// asked for, compared case-insensitively. Any unsaved changes on the old instance
				// are then written only if its finalizer runs.
				if (instance == null)
				{
					instance = new AppSettingsManager(fileName);
				}
				else if (string.Compare(instance.fileName, fileName, true) != 0)
				{
					instance = new AppSettingsManager(fileName);
				}
			return instance;			
		}
		
		/// <summary>
		/// Gets the default instance of the AppSetting object.
		/// </summary>
		/// <returns>Default instance of the AppSetting.</returns>
		/// <remarks>
		/// Default instance is derived from the ApplicationData special system folder.
		/// </remarks>
		public static AppSettingsManager GetInstance()
		{
			return GetInstance(AppSettingsManager.defaultFileName);
		}
		

		#region GetValue, GetValues
		/// <summary>
		/// Gets the value of an application configuration setting.
		/// </summary>
		/// <param name="settingName">The name of the configuration setting.</param>
		/// <returns>Value of the application configuration setting.</returns>
		/// <exception cref="T:System.Configuration.ConfigurationErrorsException">
		/// No application setting exists that has the name specified by the <see cref="settingName"/> parameter or the
		/// value has not been set.
		/// </exception>		
		public string GetValue(string settingName)
		{
			validateSettingNameParameter(settingName);

			XmlNode settingElementNode = this.appSettingsElement.SelectSingleNode("add[@key='" + settingName + "']");
			
			if (settingElementNode == null)
			{
				throw new ConfigurationErrorsException(
					string.Format("No value was supplied for the '{0}' application setting in the configuration file.",settingName)
					);
			}

			// GetAttribute returns an empty string when the attribute is absent. So a key with no
			// value yields "" rather than an exception; only a missing key throws.
			return this.decodeCommas(((XmlElement)settingElementNode).GetAttribute("value"));
		}
		
		/// <summary>
		/// Gets the value of an application configuration setting.
		/// </summary>
		/// <param name="settingName">The name of the configuration setting.</param>
		/// <param name="defaultValue">Value to be used if application setting or its value doesn't exist.</param>
		/// <returns>Value of the application configuration setting or <see cref="defaultValue"/> parameter if the
		/// setting doesn't exist or its value is not set.</returns>
		public string GetValue(string settingName, string defaultValue)
		{
			validateSettingNameParameter(settingName);

			string settingValue = null;
			string value = defaultValue;
			
			XmlNode settingElementNode = this.appSettingsElement.SelectSingleNode("add[@key='" + settingName + "']");
			if (settingElementNode != null)
			{
				settingValue = ((XmlElement)settingElementNode).GetAttribute("value");
				// GetAttribute returns an empty string for a value that is absent or empty, and
				// defaultValue applies then too.
				if (settingValue.Length != 0)
				{
					value = this.decodeCommas(settingValue);
				}
			}

			return value;
		}
		
		/// <summary>
		/// Gets an array of values for an application configuration setting.
		/// </summary>
		/// <param name="settingName">The name of the configuration setting.</param>
		/// <param name="type">The <see cref="System.Type"/> to which the value of the given setting 
		/// will be converted.  The <see cref="System.Convert.ChangeType(object, Type)"/>
		/// method is used to convert from the value to the given type.
		/// Therefore, type must be one that the type's value can be changed into
		/// using this method.</param>
		/// <returns>Each value that was specified for the application configuration 
		/// setting, converted to the <see cref="type"/> that was passed in.</returns>
		/// <exception cref="T:System.Configuration.ConfigurationErrorsException">
		/// Indicates that no application setting exists that has the name specified by 
		/// the settingName parameter or the value has not been set.
		/// </exception>
		/// <example>
		/// \code
		/// AppSettingsManager settings = AppSettingsManager.GetInstance();
		/// DateTime[] values = (DateTime[])settings.GetValues("SampleDates", typeof(DateTime));
		/// \endcode
		/// </example>
		public object[] GetValues(string settingName, Type type)
		{
			validateSettingNameParameter(settingName);
			string[] strValues = getValues(settingName);

			if (strValues != null)
			{
				System.Collections.ArrayList retValues = new System.Collections.ArrayList();

				for (int i = 0; i < strValues.Length; i++)
				{
					try
					{
						// Only FormatException is skipped. Other conversion errors, such as
						// InvalidCastException, propagate to the caller.
						retValues.Add(Convert.ChangeType(strValues[i], type));
					}
					catch(FormatException)
					{
						// ignore and don't add to returned values
					}
				}

				return retValues.ToArray();
			}

			throw new ConfigurationErrorsException(
				string.Format("No values were supplied for the '{0}' application setting in the configuration file.",settingName)
				);
		}

		#endregion

		#region SetValue, AddValue, AddValues
		/// <summary>
		/// Sets the value of an application configuration setting.
		/// </summary>
		/// <param name="settingName">The name of the configuration setting.</param>
		/// <param name="newValue">The new value for the setting.  Must support ToString.</param>
		/// <exception cref="System.InvalidCastException">
		/// The newValue parameter is not convertible to a string.
		/// </exception>
		/// <remarks>
		/// <para>
		/// Method will create a new entry in the configuration file if the setting name
		/// does not exist in the configuration file.
		/// </para>
		/// <para>
		/// Specifying a <value>null</value> value in the <see cref="newValue"/> parameter
		/// will cause the <see cref="Remove(string)"/> method to be call using the settingName
		/// to remove the setting from the configuration file.
		/// </para>
		/// </remarks>
		public void SetValue(string settingName, object newValue)
		{			
			validateSettingNameParameter(settingName);

		    // A null value deletes the whole key instead of storing an empty string.
		    if (newValue == null)
			{
				// remove setting from XmlFile
				this.Remove(settingName);
				return;
			}

			string newValueString = (string)Convert.ChangeType(newValue, TypeCode.String);

			XmlNode nodeSetting = this.appSettingsElement.SelectSingleNode("add[@key = '" + settingName + "']");

			if(nodeSetting == null)
			{
				createSettingsElement(settingName, newValueString);
			}
			else
			{
				((XmlElement)nodeSetting).SetAttribute("value", this.encodeCommas(newValueString.Trim()));
				modified=true;
			}					
		}
		
		/// <summary>
		/// Determines if an application setting has been created.
		/// </summary>
		/// <param name="settingName">Name of the configuration setting.</param>
		/// <returns><value>true</value> if the setting exists, <value>false</value> if not.</returns>
		/// <remarks>
		/// A setting is considered to exist if the name has been defined, whether a value has been specified
		/// for it or not.
		/// </remarks>
		public bool SettingExists(string settingName)
		{			
			validateSettingNameParameter(settingName);

			return (this.appSettingsElement.SelectSingleNode("add[@key='" + settingName + "']")!=null);
		}

		/// <summary>
		/// Determines if an application setting exists and contains the specified value.
		/// </summary>
		/// <param name="settingName">Name of the setting to check.</param>
		/// <param name="valueToCheck">Value to check.</param>
		/// <returns><value>true</value> if the setting exists and the setting's current value
		/// matches the value specified in <see cref="valueToCheck"/>, <value>false</value> if not.</returns>
		/// <exception cref="System.InvalidCastException">
		/// The valueToCheck parameter is not convertible to a string.
		/// </exception>
		public bool ValueExists(string settingName, object valueToCheck)
		{			
			validateSettingNameParameter(settingName);
			string valueString = (string)Convert.ChangeType(valueToCheck, TypeCode.String);

			string[] settingValues = getValues(settingName);

			return (settingValues != null && Array.IndexOf(settingValues, valueString.Trim()) >= 0);
		}
		
		/// <summary>
		/// Adds a new value to a configurationn setting.
		/// </summary>
		/// <exception cref="System.InvalidCastException">
		/// The newValue parameter is not convertible to a string.
		/// </exception>
		/// <param name="settingName">Name of the setting to add the value to.</param>
		/// <param name="valueToAdd">Value to add to the configuration setting.</param>
		public void AddValue(string settingName, object valueToAdd)
		{			
			validateSettingNameParameter(settingName);
			string valueToAddString = (string)Convert.ChangeType(valueToAdd, TypeCode.String);

			if (this.SettingExists(settingName))
			{
				string[] settingValues = getValues(settingName);

				//Don't add the value if it already exists in the setting.
				if (Array.IndexOf(settingValues, valueToAddString.Trim()) >= 0)
				{
					return;
				}
				
				XmlElement elem = getSettingsElement(settingName);
				// The existing raw value is kept and the new item is appended. For example, "a,b"
				// plus "c" becomes "a,b,c".
				elem.SetAttribute("value", elem.GetAttribute("value") + "," + this.encodeCommas(valueToAddString.Trim()));
				modified = true;
			}
			else
			{
				createSettingsElement(settingName, valueToAddString);
			}
		}

		/// <summary>
		/// Adds multiple values to the configuration setting.
		/// </summary>
		/// <param name="settingName">Name of the configuration setting.</param>
		/// <param name="valuesToAdd">List of values to add to the configuration setting.</param>
		public void AddValues(string settingName, object[] valuesToAdd)
		{			
			validateSettingNameParameter(settingName);

			for (int s=0; s < valuesToAdd.Length; s++)
			{
				try
				{
					// Values that fail conversion are skipped silently, and the rest are still
					// added.
					AddValue(settingName, Convert.ChangeType(valuesToAdd[s],TypeCode.String));
				}
				catch
				{
					//ignore values that can't be converted to a string.
				}
			}
		}
		#endregion

		#region Replace, Remove, RemoveValue
		/// <summary>
		/// Replaces a value in a configuration setting with a new value.
		/// </summary>
		/// <param name="settingName">Name of the configuration setting.</param>
		/// <param name="oldValue">The value of the setting to be replaced.</param>
		/// <param name="newValue">The value to replace the existing value.</param>
		/// <exception cref="ConfigurationErrorsException">
		/// The setting specified by the settingName argument does not exist or the
		/// oldValue was not found in the setting.
		/// </exception>
		/// <exception cref="System.InvalidCastException">
		/// The oldValue and newValue parameters are not convertible to a 
		/// string.
		/// </exception>
		public void Replace(string settingName, object oldValue, object newValue)
		{			
			validateSettingNameParameter(settingName);
			XmlElement elem = this.getSettingsElement(settingName);

			if (elem == null)
			{
				throw new ConfigurationErrorsException(string.Format("The setting '{0}' does not exist.",settingName));
			}

			string[] settingValues = getValues(settingName);

			string oldValueString = (string)Convert.ChangeType(oldValue, TypeCode.String);
			string newValueString = (string)Convert.ChangeType(newValue, TypeCode.String);

			int indx = Array.IndexOf(settingValues, oldValueString.Trim());

			if (indx >= 0)
			{
				settingValues[indx] = newValueString.Trim();
				// The whole list is re-encoded and rejoined. For example, replacing "b" in "a,b,c"
				// with "z" stores "a,z,c".
				elem.SetAttribute("value", string.Join(",",this.encodeCommas(settingValues)));
				modified = true;
			}
			else
			{
				throw new ConfigurationErrorsException(string.Format("The value '{0}' does not exist in the configuration setting '{1}'.",
					oldValueString.Trim(),
					settingName)
					);
			}
		}

		/// <summary>
		/// Removes a setting from the AppSettings section.
		/// </summary>
		/// <param name="settingName">Name of the setting to remove.</param>
		public void Remove(string settingName)
		{			
			validateSettingNameParameter(settingName);
			XmlElement elem = this.getSettingsElement(settingName);

			if (elem != null)
			{
				elem.ParentNode.RemoveChild(elem);
				modified = true;
			}
		}

		/// <summary>
		/// Removes a value from a configuration setting.
		/// </summary>
		/// <param name="settingName">Name of the configuration setting.</param> 
		/// <param name="valueToRemove">Value to be removed from the configuration setting.</param> 
		/// <exception cref="System.InvalidCastException">
		/// The valueToRemove parameters are not convertible to a string.
		/// </exception>
		public void RemoveValue(string settingName, object valueToRemove)
		{			
			validateSettingNameParameter(settingName);
			XmlElement elem = this.getSettingsElement(settingName);

			if (elem != null)
			{
				string[] settingValue = getValues(settingName);

				if (settingValue != null)
				{
					string valueToRemoveString = (string)Convert.ChangeType(valueToRemove, TypeCode.String);

					int indx = Array.IndexOf(settingValue, valueToRemoveString.Trim());

					if (indx >= 0)
					{
						// The value is rebuilt without the first match only. For example, removing
						// "b" from "a,b,b" leaves "a,b".
						string[] newValue = new string[settingValue.Length-1];
						if (indx == 0)
						{
							Array.Copy(settingValue,1,newValue,0,settingValue.Length-1);
						}
						else
						{
							Array.Copy(settingValue,0,newValue,0,indx);
							Array.Copy(settingValue,indx+1,newValue,indx,settingValue.Length-(indx+1));
						}

						elem.SetAttribute("value", string.Join(",",this.encodeCommas(newValue)));
						modified = true;
					}
				}
			}
		}
		#endregion

        /// <summary>
        /// Determines if the value of an existing configuration setting has changed from what is currently
        /// loaded.
        /// </summary>
        /// <param name="settingName">Name of the configuration setting.</param>
        /// <returns><value>true</value> if the value has changed, <value>false</value> if it has not changed.</returns>
        /// <remarks>
        /// This method compares the value of the setting with the value as it currently exists in the file.
        /// If the manager class is managing the application's current configuration file, the value in the 
        /// internal cache will be used when compared against the value from the configuration file.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">
        /// Application config file has changed on disk since configuration manager was loaded and target setting doesn't exist in the configuration manager object.
        /// </exception>
        public bool HasSettingChanged(string settingName) 
        {
            bool flag = true;
			validateSettingNameParameter(settingName);
            // A fresh instance re-reads the file from disk, so the comparison is in-memory state
            // against the saved file.
            AppSettingsManager manager = new AppSettingsManager(this.fileName);

            if (this.SettingExists(settingName)) 
            {
                if (manager.SettingExists(settingName)) 
                {
                    // When the key exists in memory but not on disk, flag stays true and the
                    // setting counts as changed.
                    flag = this.GetValue(settingName) != manager.GetValue(settingName);
                }
            }	   
            else if (!manager.SettingExists(settingName)) 
            {
                throw new InvalidOperationException("The setting has never existed");
            }

            return flag;
        }

        /// <summary>
        /// Abandons any changes that have been made to the configuration file.
        /// </summary>
        /// <remarks>
        /// This method abandons all changes to the XML document and reloads it from disk.
        /// </remarks>
        public void RejectChanges()
		{
			if (modified)
			{
				// Reloading also clears modified. A file not saved yet starts again from the
				// application's own config, as in the constructor, and fileName stays the same.
				string managedFileName = this.fileName;
				this.load(File.Exists(managedFileName) ? managedFileName : AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
				this.fileName = managedFileName;
			}
		}

		/// <summary>
		/// Saves the current XmlDocument and sets the Modified property to false.
		/// </summary>
		public void Save()
		{
			if (modified)
			{
				try
				{
					// The per-user folder may not exist on first save. Any failure is swallowed
					// and modified stays true, so a later Save retries.
					Directory.CreateDirectory(Path.GetDirectoryName(fileName));
					xmlDocument.Save(fileName);
					modified = false;
				}
				catch
				{
				}
			}
		}
		#endregion

		#region Private Methods
		private void load(string fileName)
		{
			xmlDocument = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(fileName);
				
			// A config without an appSettings section gets an empty one appended, so every later
			// lookup can assume the element exists.
			appSettingsElement = (XmlElement)this.xmlDocument.SelectSingleNode("//configuration/appSettings");

			if (appSettingsElement == null)
			{
				appSettingsElement = xmlDocument.CreateElement("appSettings");
				xmlDocument.DocumentElement.AppendChild(appSettingsElement);
			}

			modified = false;
			this.fileName = fileName;

		}
		private XmlElement createSettingsElement(string key)
		{
			XmlElement elem = xmlDocument.CreateElement("add");
			elem.SetAttribute("key",key);
			elem.SetAttribute("value",string.Empty);

			appSettingsElement.AppendChild(elem);

			modified = true;

			return elem;
		}
		private XmlElement createSettingsElement(string key, string elementValue)
		{
			XmlElement elem = createSettingsElement(key);
			elem.SetAttribute("value",this.encodeCommas(elementValue));

			modified = true;

			return elem;
		}

		private XmlElement getSettingsElement(string key)
		{
			return this.appSettingsElement.SelectSingleNode("add[@key='" + key + "']") as XmlElement;
		}

		private string[] getValues(string key)
		{
			XmlElement elem = (XmlElement)this.appSettingsElement.SelectSingleNode("add[@key='" + key + "']");
			
			if (elem != null)
			{
				string attrValue = elem.GetAttribute("value");

				// An empty value gives an empty array rather than one empty entry, so "" holds no
				// values.
				if (attrValue.Length == 0)
				{
					return new string[0];
				}
				else 
				{
					return this.decodeCommas(attrValue.Split(','));
				}
			} 

			return null;
		}

		private string encodeCommas(string valueString)
		{
			// Commas inside a single value are replaced by a marker text before storing.
			// SetAttribute escapes the ampersand again when the XML is written.
			return valueString.Replace(",","&amp;comma;");
		}

		private string[] encodeCommas(string[] valueStrings)
		{
			for (int v = 0; v < valueStrings.Length; v++)
			{
				valueStrings[v] = this.encodeCommas(valueStrings[v]);
			}
			return valueStrings;
		}

		private string decodeCommas(string valueString)
		{
			// Decoding turns the marker back into the comma it stands for.
			return valueString.Replace("&amp;comma;",",");
		}

		private string[] decodeCommas(string[] valueStrings)
		{
			for (int v = 0; v < valueStrings.Length; v++)
			{
				valueStrings[v] = this.decodeCommas(valueStrings[v]);
			}
			return valueStrings;
		}

		private void validateSettingNameParameter(string settingName)
		{
			if (settingName==null)
			{
				throw new ArgumentNullException("settingName");
			}

			if (settingName.Length==0)
			{
				throw new ArgumentException("settingName");
			}
		}
		#endregion

		#region Private Variables
		private static AppSettingsManager instance;

		private static readonly string defaultFileName;
		private string fileName;
		private XmlDocument xmlDocument;
		private XmlElement appSettingsElement;
		private bool modified;
		#endregion
	}
}
