using System;
using System.IO;
using System.Text.RegularExpressions;
using Mmf = System.IO.MemoryMappedFiles;

namespace BKUtils
{
  /// <summary>
  /// A named shared memory block that holds one window handle, so a second instance of a program
  /// can find the first one's window. Mono keeps named maps inside one process, so there the block
  /// is a file of the same name in the temp folder.
  /// </summary>
  public class MemoryMappedFile : IDisposable
  {
    public enum FileAccess
    {
      ReadOnly,
      ReadWrite
    }

    private static readonly bool IsUnix = Environment.OSVersion.Platform == PlatformID.Unix
                                          || Environment.OSVersion.Platform == PlatformID.MacOSX;

    private readonly Mmf.MemoryMappedFile map;
    private readonly Mmf.MemoryMappedViewAccessor view;

    private MemoryMappedFile(Mmf.MemoryMappedFile map, Mmf.MemoryMappedViewAccessor view)
    {
      this.map = map;
      this.view = view;
    }

    /// <summary>Creates (or opens) the block <paramref name="name"/> of <paramref name="size"/> bytes.</summary>
    public static MemoryMappedFile CreateMMF(string name, FileAccess access, int size)
    {
      var rights = access == FileAccess.ReadOnly ? Mmf.MemoryMappedFileAccess.Read : Mmf.MemoryMappedFileAccess.ReadWrite;
      Mmf.MemoryMappedFile map;
      if(IsUnix)
      {
        var stream = new FileStream(BackingFile(name), FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite);
        if(stream.Length < size)
          stream.SetLength(size);
        map = Mmf.MemoryMappedFile.CreateFromFile(stream, null, size, rights, null, HandleInheritability.None, false);
      }
      else
        map = Mmf.MemoryMappedFile.CreateOrOpen(name, size, rights);
      return new MemoryMappedFile(map, map.CreateViewAccessor(0, size, rights));
    }

    /// <summary>Reads the handle stored in block <paramref name="name"/>; throws when the block does not exist.</summary>
    public static IntPtr ReadHandle(string name)
    {
      if(IsUnix)
      {
        byte[] bytes = File.ReadAllBytes(BackingFile(name));
        if(bytes.Length < IntPtr.Size)
          return IntPtr.Zero;
        return IntPtr.Size == 8 ? new IntPtr(BitConverter.ToInt64(bytes, 0)) : new IntPtr(BitConverter.ToInt32(bytes, 0));
      }
      using(var map = Mmf.MemoryMappedFile.OpenExisting(name, Mmf.MemoryMappedFileRights.Read))
      using(var view = map.CreateViewAccessor(0, IntPtr.Size, Mmf.MemoryMappedFileAccess.Read))
      {
        return IntPtr.Size == 8 ? new IntPtr(view.ReadInt64(0)) : new IntPtr(view.ReadInt32(0));
      }
    }

    /// <summary>Stores <paramref name="handle"/> at the start of the block.</summary>
    public void WriteHandle(IntPtr handle)
    {
      if(IntPtr.Size == 8)
        view.Write(0, handle.ToInt64());
      else
        view.Write(0, handle.ToInt32());
      view.Flush();
    }

    public void Dispose()
    {
      view.Dispose();
      map.Dispose();
    }

    private static string BackingFile(string name)
    {
      return Path.Combine(Path.GetTempPath(), Regex.Replace(name, @"[\\/:]", "_"));
    }
  }
}
