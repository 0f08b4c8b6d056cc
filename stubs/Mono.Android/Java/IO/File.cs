// Stand-in of java.io.File: a path on the host's file system.
using System.IO;
using System.Linq;

namespace Java.IO
{
	public partial interface ISerializable
	{
	}

	public partial class File : Java.Lang.Object, ISerializable
	{
		public static readonly string Separator = "/";

		readonly string path;

		public File(string pathname)
		{
			path = pathname;
		}

		public File(File parent, string child)
		{
			path = System.IO.Path.Combine(parent.path, child);
		}

		public File(string parent, string child)
		{
			path = System.IO.Path.Combine(parent, child);
		}

		public string Path => path;

		public string AbsolutePath => System.IO.Path.GetFullPath(path);

		/// <summary>
		/// GetFullPath resolves "." and "..", but not symbolic links, unlike
		/// java.io.File.getCanonicalPath.
		/// </summary>
		public string CanonicalPath => AbsolutePath;

		public File AbsoluteFile => new File(AbsolutePath);

		public string Name => System.IO.Path.GetFileName(path.TrimEnd('/'));

		public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);

		public File ParentFile => Parent == null ? null : new File(Parent);

		public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);

		public bool IsDirectory => Directory.Exists(path);

		public bool IsFile => System.IO.File.Exists(path);

		/// <summary>
		/// No permissions are checked in this stub. CanRead and CanWrite are true for any existing
		/// path, whereas java.io.File reports whether access is actually allowed.
		/// </summary>
		public bool CanRead() => Exists();

		public bool CanWrite() => Exists();

		public long Length() => IsFile ? new FileInfo(path).Length : 0;

		public long LastModified() => Exists() ? new System.DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds() : 0;

		public bool Mkdir()
		{
			if (Exists() || !Directory.Exists(Parent))
				return false;
			Directory.CreateDirectory(path);
			return true;
		}

		public bool Mkdirs()
		{
			if (Exists())
				return false;
			Directory.CreateDirectory(path);
			return true;
		}

		public bool CreateNewFile()
		{
			if (Exists())
				return false;
			System.IO.File.Create(path).Dispose();
			return true;
		}

		public bool Delete()
		{
			if (IsFile)
			{
				System.IO.File.Delete(path);
				return true;
			}
			if (IsDirectory && !Directory.EnumerateFileSystemEntries(path).Any())
			{
				Directory.Delete(path);
				return true;
			}
			return false;
		}

		public bool RenameTo(File dest)
		{
			if (IsFile)
				System.IO.File.Move(path, dest.path);
			else if (IsDirectory)
				Directory.Move(path, dest.path);
			else
				return false;
			return true;
		}

		public string[] List() => IsDirectory ? Directory.GetFileSystemEntries(path).Select(System.IO.Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal).ToArray() : null;

		public File[] ListFiles() => IsDirectory ? Directory.GetFileSystemEntries(path).OrderBy(n => n, System.StringComparer.Ordinal).Select(p => new File(p)).ToArray() : null;

		public override string ToString() => path;

		public override bool Equals(object obj) => obj is File f && f.AbsolutePath == AbsolutePath;

		public override int GetHashCode() => AbsolutePath.GetHashCode();
	}
}
