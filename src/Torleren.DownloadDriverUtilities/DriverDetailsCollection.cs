/*
 * These are serializable data holders for a set of downloadable drivers. DriversToBeUpgraded fills
 * LocalVersion and Difference. Difference is marked NonSerialized, so it is left out when the
 * objects are serialized.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Xml.Serialization;

namespace Torleren.DownloadDriverUtilities
{
	[Serializable]
	public class DriverInformation
	{
		public string Name;
		public string Version;
		public string LocalVersion;
		public string Description;
		public string FileSize;
		public string Date;
		public string Reference;
		public string FileName;

		[NonSerialized]
		public VersionDifference Difference;
	}

	[Serializable]
	public class DriverDetailsCollection
	{
		public string DownloadDescription;
		public int DownloadError;
		public DriverInformation[] DriverDetails;
	}
}
