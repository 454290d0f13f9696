/*
 * Locates, reads and writes a DES-encrypted daily password file kept in a folder under the common
 * application data directory. Init must run first: it checks the registry key and value, builds
 * the absolute path into PasswordFile, and confirms that the file exists and can be read.
 * LoadPasswordFromFile and SavePasswordToFile then reuse that path, using the ASCII bytes of KEY
 * as the key and the same bytes as the IV. Every method reports failure through an errMessage out
 * parameter instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.ControlPanel
{
  /// <summary>
  /// Desc:
  ///   Implementation of a class to load and save the encrypted version of cmm daily password.
  /// </summary>
  public class KPasswordHandling
  {
    // *******************************************************************
    // Members
    // *******************************************************************
    private const string PW_FILE = "CMMCtrlPanel.txt"; // Name your daily password file that must be placed inside cmm application data folder.
    /// <summary>
    /// Empty until Init succeeds; Load and Save open whatever path is stored here.
    /// </summary>
    private string   PasswordFile = "";

    /// <summary>
    /// DES needs an 8-byte key, so this must stay exactly eight ASCII characters, and changing it
    /// leaves existing files unreadable by LoadPasswordFromFile.
    /// </summary>
    const string KEY = "CHANGEME"; // 8 Ascii chars


    // *******************************************************************
    // Construction
    // *******************************************************************
    public KPasswordHandling()
    {
    }


    // *******************************************************************
    // Methods
    // *******************************************************************
    public bool Init(out string errMessage)
    {
      errMessage = "";

      // Only read access to necessary registry values is required.
      if (!CheckReadAccessToNecessaryRegistryKeys(out errMessage))
      {
        return false;
      }

      // Get absolut filename of daily password file.
      PasswordFile = GetAbsolutePasswortFilename(out errMessage);
      // GetAbsolutePasswortFilename returns an empty path and sets errMessage on failure, so the
      // message decides the outcome, not the path.
      if (errMessage.Length > 0)
      {
        return false;
      }

      // Check existence of daily password file.
      if (!File.Exists(PasswordFile))
      {
        errMessage = KResManager.GetResString("PWD_FILE_NOT_EXIST");
        return false;
      }

      // Only read access to existing daily password file is required.
      if (!IsReadAccessToPasswordFileAllowed(out errMessage))
      {
        return false;
      }

      return true;
    }

    private bool CheckReadAccessToNecessaryRegistryKeys(out string errMessage)
    {
      errMessage = "";

      if (KRegistryHandling.GetCMMRegKey(false, out errMessage) == null)
      {
        return false;
      }

      string applicationDataFileName = KRegistryHandling.GetCMMRegAppDataValue(out errMessage);
      // Fails both on an empty folder value and on any reported error; an empty value would also
      // make GetAbsolutePasswortFilename throw when it reads the last character.
      if (applicationDataFileName.Length <= 0 || errMessage.Length > 0)
      {
        return false;
      }

      return true;
    }

    private string GetAbsolutePasswortFilename(out string errMessage)
    {
      errMessage = "";

      try
      {
        string applicationDataFileName = KRegistryHandling.GetCMMRegAppDataValue(out errMessage);
        if (errMessage.Length > 0)     
        {
          return "";
        }

        // An empty folder value throws here and ends in the catch below. Example: a folder value
        // Foo becomes Foo plus a separator, and the result is the common application data folder,
        // then Foo, then CMMCtrlPanel.txt. A rooted folder value replaces the common folder,
        // because Path.Combine keeps only the rooted part.
        if (applicationDataFileName[applicationDataFileName.Length-1] != Path.DirectorySeparatorChar) 
        {
          applicationDataFileName += Path.DirectorySeparatorChar;  // Ensure appending file name 
        }

        return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), applicationDataFileName), PW_FILE);
      }
      catch (Exception e)
      {
        errMessage = "GetAbsolutePasswortFilename\n" + e.Message;
      }

      return "";
    }

    private bool IsReadAccessToPasswordFileAllowed(out string errMessage)
    {
      errMessage = "";

      try
      {
        // Opening and closing the file is the whole access test; nothing is read.
        FileStream fs = File.OpenRead(PasswordFile);
        fs.Close();
        return true;
      }
      catch (System.UnauthorizedAccessException) 
      {
        errMessage = KResManager.GetResString("READ_ACCESS_DENIED_PWD_FILE");
      }
      catch (Exception e)
      {
        errMessage = "IsReadAccessToPasswordFileAllowed\n" + e.Message;
      }

      return false;
    }

    private bool IsWriteAccessToPasswordFileAllowed(out string errMessage)
    {
      errMessage = "";

      try
      {
        // OpenWrite would create a missing file, but SavePasswordToFile only calls this after the
        // read check has passed on the existing file.
        FileStream fs = File.OpenWrite(PasswordFile);
        fs.Close();
        return true;
      }
      catch (System.UnauthorizedAccessException) 
      {
        errMessage = KResManager.GetResString("WRITE_ACCESS_DENIED_PWD_FILE");
      }
      catch (Exception e)
      {
        errMessage = "IsWriteAccessToPasswordFileAllowed\n" + e.Message;
      }

      return false;
    }

    public string LoadPasswordFromFile(out string errMessage)
    {
      errMessage = "";

      if (!IsReadAccessToPasswordFileAllowed(out errMessage))
      {
        return "";
      }

      try
      {
        FileStream fStream = new FileStream(PasswordFile, FileMode.Open, FileAccess.Read);
        DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
        cryptic.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(KEY);
        // The IV equals the key, so the file only decrypts with the same settings that
        // SavePasswordToFile uses.
        cryptic.IV = cryptic.Key;
        CryptoStream cStream = new CryptoStream( fStream, cryptic.CreateDecryptor(), CryptoStreamMode.Read );

        StreamReader sReader = new StreamReader( cStream );
        string password = sReader.ReadToEnd();
        sReader.Close();
        cStream.Close();
        fStream.Close();

        return password;
      }
      catch (Exception e)
      {
        errMessage = "LoadPasswordFromFile\n" + e.Message;
      }
      
      // Callers must treat both an empty string (access check failed) and null (read or decryption
      // error) as failure.
      return null;
    }

    public void SavePasswordToFile(string pw, out string errMessage)
    {
      errMessage = "";

      if (!IsReadAccessToPasswordFileAllowed(out errMessage))
      {
        return;
      }

      if (!IsWriteAccessToPasswordFileAllowed(out errMessage))
      {
        return;
      }

      try
      {
        // Truncate requires the file to exist and empties it before the new ciphertext is written.
        FileStream fStream = new FileStream(PasswordFile, FileMode.Truncate, FileAccess.Write);
        DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
        cryptic.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(KEY);
        cryptic.IV = cryptic.Key;
        CryptoStream cStream = new CryptoStream( fStream, cryptic.CreateEncryptor(), CryptoStreamMode.Write );

        StreamWriter sWriter = new StreamWriter( cStream );
        sWriter.Write(pw);
        // Closing the writer flushes it, writes the final encrypted block and closes the
        // underlying streams; the later Close calls on the already closed streams have no further
        // effect.
        sWriter.Close();
        cStream.Close();
        fStream.Close();
      }
      catch (Exception e)
      {
        errMessage = "SavePasswordToFile\n" + e.Message;
      }
    }
  }
}
