/*
 * Gives scripts file-system access through the JSI module: drive listing, folder and file
 * operations, and path helpers. Most operations wrap each file-system call in its own try block
 * and return a bool, so a script sees success or failure instead of an exception. After creating,
 * moving, copying or writing, they check that the result exists before returning true. Read and
 * list operations return null when the target is missing. Several path helpers, built on
 * System.IO.Path and Directory.GetParent, return null in place of an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using SixLabors.ImageSharp;

using Microsoft.Data.Sqlite;

namespace Melbenex
{
  public class JSIDisk : JSIModule
  {
    public JSIDisk(IWebView webView) : base(webView){}

    /// <summary>
    /// Each drive name ends in the separator. A name that already ends in one, such as "/", is kept
    /// as is, and "/mnt/sd" becomes "/mnt/sd/".
    /// </summary>
    public List<string> Drives_list()
    {
      var files = new List<string>();
      string sep = Path.DirectorySeparatorChar + "";

      DriveInfo[] drives = DriveInfo.GetDrives ();
      foreach (DriveInfo drive in drives)
        files.Add (drive.ToString () + (drive.ToString ().EndsWith (sep) ? "" : sep));
      
      return files;
    }

    // -----------------------------------
    // Directories

    public bool Dir_exists(string path)
    {
      // A path that can't be checked counts as missing, so this returns false instead of throwing.
      try { if (!Directory.Exists(path)) return false; }
      catch { return false; }

      return true;
    }
    /// <summary>
    /// An existing folder returns true at once. Otherwise the result is whether the folder exists
    /// after CreateDirectory, which also creates any missing parents.
    /// </summary>
    public bool Dir_create(string path)
    {
      try { if (Directory.Exists(path)) return true; } catch {}

      try { Directory.CreateDirectory(path); }
      catch { return false; }

      try { if (Directory.Exists(path)) return true; }
      catch {}

      return false;
    }
    /// <summary>
    /// False when the source is missing or Move throws. True only when newPath is found afterwards.
    /// </summary>
    public bool Dir_move(string path,string newPath)
    {
      try { if (!Directory.Exists(path)) return false; } catch {}

      try { Directory.Move(path, newPath); }
      catch { return false; }

      try { if (Directory.Exists(newPath)) return true; }
      catch { return false; }

      return false;
    }
    /// <summary>
    /// A folder that is already gone counts as deleted. Without recursive, Delete throws on a
    /// non-empty folder and the result is false.
    /// </summary>
    public bool Dir_delete(string path,bool recursive = false)
    {
      try { if (!Directory.Exists(path)) return true; }
      catch {}

      try { Directory.Delete(path, recursive); }
      catch { return false; }

      try { if (Directory.Exists(path)) return false; }
      catch { return true; }

      return true;
    }

    /// <summary>
    /// Null for a missing folder. With insertSlashOnDir, folder entries get a trailing separator so
    /// a script can tell them from files.
    /// </summary>
    public List<string> Dir_list(string path, bool insertSlashOnDir = false)
    {
      List<string> list = new List<string>();
      DirectoryInfo info = new DirectoryInfo(path);

      try { if (!Directory.Exists(path)) return null; }
      catch { return null; }

      foreach (var f in info.GetFileSystemInfos())
        list.Add(f.ToString() + ((f.Attributes & FileAttributes.Directory) == FileAttributes.Directory && insertSlashOnDir != false ? Path.DirectorySeparatorChar + "" : ""));
      
      return list;

    }
    /// <summary>
    /// Each entry is a dictionary holding name, then directory=true for folders or size in bytes
    /// for files, and created as Unix seconds from the UTC creation time. A missing folder gives
    /// null, but an existence check that throws gives an empty list.
    /// </summary>
    public List<Dictionary<string,object>> Dir_listInfo(string path, bool insertSlashOnDir = false)
    {
      List<Dictionary<string,object>> list = new List<Dictionary<string,object>>();

      try { if (!Directory.Exists(path)) return null; }
      catch { return list; }

      DirectoryInfo info = new DirectoryInfo(path);

      foreach (var f in info.GetFileSystemInfos())
      {
        Dictionary<string,object> map = new Dictionary<string,object>();

        map.Add("name", f.Name + ((f.Attributes & FileAttributes.Directory) == FileAttributes.Directory && insertSlashOnDir != false ? Path.DirectorySeparatorChar + "" : ""));

        if ((f.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
        {
          map.Add("directory", true);
          map.Add("created", Helper.DateTimeToEpoch(((DirectoryInfo)f).CreationTimeUtc));
        } else {
          map.Add("size", ((FileInfo)f).Length);
          map.Add("created", Helper.DateTimeToEpoch(((FileInfo)f).CreationTimeUtc));
        }

        list.Add(map);
      }
      
      return list;
    }

    // -----------------------------------
    // Files

    public bool File_exists(string path)
    {
      try { if (!File.Exists(path)) return false; }
      catch { return false; }

      return true;
    }
		/// <summary>
		/// File.Copy is called without overwrite, so an existing newPath makes the copy throw and
		/// the result false.
		/// </summary>
		public bool File_copy(string path, string newPath)
		{
      try { if (!File.Exists(path)) return false; }
      catch { return false; }

      try { File.Copy(path, newPath); }
      catch { return false; }

      try { if (File.Exists(newPath)) return true; }
      catch { return false; }

      return false;
		}
    /// <summary>
    /// Unlike File_copy, an existence check that throws doesn't stop the move, and Move itself then
    /// decides the result.
    /// </summary>
    public bool File_move(string path, string newPath)
		{
      try { if (!File.Exists(path)) return false; }
      catch {}

      try { File.Move(path, newPath); }
      catch { return false; }

      try { if (File.Exists(newPath)) return true; }
      catch { return false; }

      return false;
		}
		/// <summary>
		/// A file that is missing, or can't be checked, counts as deleted. The result is true once
		/// the file is gone.
		/// </summary>
		public bool File_delete(string path)
		{
      try { if (!File.Exists(path)) return true; }
      catch { return true; }

      try { File.Delete(path); } catch { return false; }

      try { if (!File.Exists(path)) return true; }
      catch { return true; }

      return false;
		}
		/// <summary>
		/// Null when the file is missing. An error while reading, after the check, reaches the
		/// caller.
		/// </summary>
		public string File_read(string path)
		{
      // Verificar se o ficheiro existe
      try { if (!File.Exists(path)) return null; }
      catch { return null; }

			return File.ReadAllText(path, Encoding.UTF8);
		}
		/// <summary>
		/// The temporary file sits beside the target, so writing "notes.txt" goes through
		/// "notes.txt.tmp". Replace is given no backup name, so no copy of the old content is kept.
		/// </summary>
		public bool File_write(string path, string content)
		{

      // Verificar se a pasta onde o ficheiro é criado existe
      try { if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path)))) return false; }
      catch { return false; }

      // Escrever o conteudo num ficheiro temporário, para o ficheiro existente ficar intacto se falhar
      try { File.WriteAllText(path + ".tmp", content, Encoding.UTF8); }
      catch { File.Delete(path + ".tmp"); return false; }

      // Substituir o ficheiro caso exista, ou criá-lo
      try { if (File.Exists(path)) File.Replace(path + ".tmp", path, null); else File.Move(path + ".tmp", path); }
      catch { return false; }

      // Verificar se o ficheiro foi criado
      try { if (!File.Exists(path)) return false; }
      catch { return false; }

      return true;
		}

    // -----------------------------------
    // Paths & File Info
    
    public string Path_fileName(string path)
    {
      // Null for a path that ends in a separator, such as "a/b/", where GetFileName gives an empty
      // name.
      string file = Path.GetFileName(path);
      return file != "" ? file : null;
    }
    public string Path_extension(string path)
    {
      // This works on the file name alone, so a dot in a folder name isn't taken: "a.b/c" gives
      // null and "a/c.txt" gives ".txt".
      string ext = Path.GetExtension(Path_fileName(path));
      return ext != "" ? ext : null;
    }
    public string Path_baseName(string path)
    {
      // "a/b.tar.gz" gives "b.tar", because only the last extension is dropped.
      string file = Path.GetFileNameWithoutExtension(Path_fileName(path));
      return file != "" ? file : null;
    }
    public string Path_changeExtension(string path, string extension)
    {       
      // A null extension removes the extension. "a/b.txt" with "json" gives "a/b.json".
      return Path.ChangeExtension(path, extension);
    }
    public string Path_parent(string path)
    {
      try
      {
        // Trailing separators are trimmed so GetParent climbs one level, except for a lone "/" or
        // a drive root such as "C:\". "/usr/lib/" becomes "/usr/lib", whose parent "/usr" is
        // returned as "/usr/".
        if (path.Length > 1 && !path.EndsWith(":\\") && !path.EndsWith(":/")) path = path.TrimEnd(new char[] { '/', '\\', Path.DirectorySeparatorChar });
        // A path with a single leading slash, such as "/usr" or "/", has the root as its parent.
        if (path.StartsWith("/") && path.Count(c => c == '/') == 1) return "/";

        string pathname = Directory.GetParent(path).ToString();
  
        // The result ends in a separator. A drive root has no parent, so ToString throws on it and
        // the catch returns null.
        return pathname != "" ? pathname + Path.DirectorySeparatorChar + "" : null;
      }
      catch {}

      return null;
    }
  }
}
