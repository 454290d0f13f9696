using System;
using System.IO;
using System.Web.Services.Protocols;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Reads and removes the setup files kept on this PC: the working copies and originals that the
	/// local setup service (hosted by SetupMainPlugin) stores under StorageDirectory, one folder a
	/// database.
	/// </summary>
	public class LocalHandler
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(LocalHandler));

		/// <summary>The node whose setup is being edited; null when none.</summary>
		public NodeKey ActiveSetupNode { get; set; }

		/// <summary>Folder of the local setup service's files.</summary>
		public string StorageDirectory { get; set; }

		/// <summary>
		/// Starts editing key: drops its working copy in the local setup service, so what is edited
		/// next is loaded from the server.
		/// </summary>
		public void CleanupFiles(NodeKey key)
		{
			ActiveSetupNode = key;
			SetupServer request = new SetupServer { SoapVersion = SoapProtocolVersion.Soap12 };
			request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
			ServerFeedBack[] res = request.CleanupFiles(new WServerHeader(key.ToString()).W, key.ToString());
			if (res != null && res.Length > 0 && res[0].ErrorCode != 0)
				log.Error("CleanupFiles " + key + ": " + res[0].ErrorText);
		}

		/// <summary>Deletes the working copy of database on this PC.</summary>
		public void DeletePlantFiles(string database)
		{
			if (ActiveSetupNode != null && ActiveSetupNode.Database == database)
				ActiveSetupNode = null;
			if (String.IsNullOrEmpty(StorageDirectory) || String.IsNullOrEmpty(database))
				return;
			string folder = Path.Combine(StorageDirectory, database);
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
		}
	}
}
