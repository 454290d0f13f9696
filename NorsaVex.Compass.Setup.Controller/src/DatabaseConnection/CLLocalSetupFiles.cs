using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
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
			RenameDatabase(target, GlobalSettings.ServerName, newDatabase);
			return new NodeKey(GlobalSettings.SetupApplicationId, String.Format("{0}/{1}/0", GlobalSettings.ServerName, newDatabase));
		}

		/// <summary>
		/// Moves the node keys of a database's files (their names and the keys they hold) from the server and database
		/// they were saved under to server/database: the plant tree's file is named after the old "server/database".
		/// </summary>
		private static void RenameDatabase(string folder, string server, string database)
		{
			string tree = Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories)
				.Select(f => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f))).FirstOrDefault(k => new NodeKey(k).IsPlantNode);
			if (tree == null)
				return;
			NodeKey old = new NodeKey(tree);
			string from = "(" + Regex.Escape(old.Server) + ")(/" + Regex.Escape(old.Database) + ")?";
			MatchEvaluator moved = m => server + (m.Groups[2].Success ? "/" + database : "");
			Regex key = new Regex("^" + from + "(?=/|$)");
			Regex text = new Regex("(?<=>)" + from + "(?=[/<])");
			foreach (string file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories))
			{
				File.WriteAllText(file, text.Replace(File.ReadAllText(file), moved));
				string name = key.Replace(Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file)), moved);
				string renamed = Path.Combine(Path.GetDirectoryName(file), Uri.EscapeDataString(name) + ".xml");
				if (renamed != file)
					File.Move(file, renamed);
			}
		}
	}
}
