using System.IO;

namespace NorsaVex.Compass.Setup.XmlTransmitter
{
	/// <summary>
	/// File helpers shared by the providers that read the setup data files (lookup lists, rules,
	/// packet files, layouts). Failures are logged and give null.
	/// </summary>
	public class CLProviderBase
	{
		protected static log4net.ILog log = log4net.LogManager.GetLogger("ProviderBase");

		/// <summary>
		/// The empty list the providers give when they hold nothing.
		/// </summary>
		protected static readonly string[] DefaultStringArray = new string[0];

		/// <summary>
		/// The existing directory, or the newly created one; null if it cannot be created.
		/// </summary>
		protected static DirectoryInfo CreateDirectory(string path)
		{
			DirectoryInfo directoryInfo = null;
			if (Directory.Exists(path))
				directoryInfo = new DirectoryInfo(path);
			else
			{
				try
				{
					directoryInfo = Directory.CreateDirectory(path);
				}
				catch (IOException ioException)
				{
					log.Error(string.Format("CreateDirectory(). IOException: {0}. {1}", path, ioException.Message));
				}
				catch (System.UnauthorizedAccessException unauthorizedAccessException)
				{
					log.Error(string.Format("CreateDirectory(). UnauthorizedAccessException: {0}. {1}", path, unauthorizedAccessException.Message));
				}
			}
			return directoryInfo;
		}

		/// <summary>
		/// The directory if it exists, else null.
		/// </summary>
		protected static DirectoryInfo GetDirectory(string path)
		{
			if (Directory.Exists(path))
				return new DirectoryInfo(path);
			return null;
		}

		/// <summary>
		/// Full names of the files in path that match pattern, sorted by name; empty when there
		/// are none or the directory cannot be read.
		/// </summary>
		protected static string[] GetFiles(string path, string pattern)
		{
			try
			{
				string[] files = Directory.GetFiles(path, pattern);
				System.Array.Sort(files, System.StringComparer.OrdinalIgnoreCase);
				return files;
			}
			catch (IOException ioException)
			{
				log.Error(string.Format("GetFiles(). IOException: {0}. {1}", path, ioException.Message));
			}
			catch (System.UnauthorizedAccessException unauthorizedAccessException)
			{
				log.Error(string.Format("GetFiles(). UnauthorizedAccessException: {0}. {1}", path, unauthorizedAccessException.Message));
			}
			return new string[0];
		}

		/// <summary>
		/// Opens a file for reading; null on the usual I/O errors.
		/// </summary>
		protected static FileStream OpenFile(string fileName)
		{
			FileStream localStream = null;
			try
			{
				localStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (FileNotFoundException fileNotFoundException)
			{
				log.Error(string.Format("LoadFile(). FileNotFoundException: {0}. {1}", fileName, fileNotFoundException.Message));
			}
			catch (DirectoryNotFoundException directoryNotFoundException)
			{
				log.Error(string.Format("LoadFile(). DirectoryNotFoundException: {0}. {1}", fileName, directoryNotFoundException.Message));
			}
			catch (IOException ioException)
			{
				log.Error(string.Format("LoadFile(). IOException: {0}. {1}", fileName, ioException.Message));
			}
			catch (System.UnauthorizedAccessException unauthorizedAccessException)
			{
				log.Error(string.Format("LoadFile(). UnauthorizedAccessException: {0}. {1}", fileName, unauthorizedAccessException.Message));
			}
			return localStream;
		}
	}
}
