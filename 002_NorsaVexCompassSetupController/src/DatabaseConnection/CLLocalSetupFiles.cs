using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	/// <summary>
	/// The setup-file calls CLDatabaseConnection makes on SetupModel.Instance.FileHandler, which 011's LocalHandler
	/// does not offer: a setup file is a zip of the database's folder of local setup files (one folder, named after
	/// the database, under LocalHandler.StorageDirectory). Methods LocalHandler gains itself take precedence.
	/// </summary>
	internal static class CLLocalSetupFiles
	{
		private const string SetupFileExtension = ".zip";

		public static bool DoesDatabaseExist(this LocalHandler handler, string database)
		{
			return !String.IsNullOrEmpty(handler.StorageDirectory) && !String.IsNullOrEmpty(database)
				&& Directory.Exists(Path.Combine(handler.StorageDirectory, database));
		}

		public static bool SaveSetupFiles(this LocalHandler handler, string database)
		{
			return SaveSetupFiles(handler, database, Path.Combine(handler.StorageDirectory ?? "", database + SetupFileExtension));
		}

		public static bool SaveSetupFiles(this LocalHandler handler, string database, string fileName)
		{
			if (!handler.DoesDatabaseExist(database))
				return false;
			if (File.Exists(fileName))
				File.Delete(fileName);
			ZipFile.CreateFromDirectory(Path.Combine(handler.StorageDirectory, database), fileName, CompressionLevel.Optimal, true);
			return true;
		}

		/// <summary>The database a setup file holds: the name of its one top-level folder.</summary>
		public static string ExtractPlantNameFromSetupFile(this LocalHandler handler, string fileName)
		{
			try
			{
				using (ZipArchive zip = ZipFile.OpenRead(fileName))
				{
					string[] folders = zip.Entries.Select(e => e.FullName.Split('/', '\\')[0]).Distinct().ToArray();
					if (folders.Length != 1)
						throw new ApplicationException("Not a setup file: " + fileName);
					return folders[0];
				}
			}
			catch (InvalidDataException ex)
			{
				throw new ApplicationException("Not a setup file: " + fileName, ex);
			}
		}

		/// <summary>Unpacks a setup file as the local copy of newDatabase and returns that database's node key.</summary>
		public static NodeKey UnpackSetupFile(this LocalHandler handler, string fileName, string newDatabase)
		{
			string database = handler.ExtractPlantNameFromSetupFile(fileName);
			string target = Path.Combine(handler.StorageDirectory, newDatabase);
			if (Directory.Exists(target))
				throw new ApplicationException("Database exists already: " + newDatabase);
			string temp = Path.Combine(handler.StorageDirectory, Guid.NewGuid().ToString("N"));
			ZipFile.ExtractToDirectory(fileName, temp);
			Directory.Move(Path.Combine(temp, database), target);
			Directory.Delete(temp, true);
			return new NodeKey(GlobalSettings.SetupApplicationId, String.Format("{0}/{1}/0", GlobalSettings.ServerName, newDatabase));
		}
	}
}
