// Stand-in: java.lang and java.io as Xamarin binds them, over System.IO.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Java.Lang
{
    public class Object
    {
        public Class Class { get { return Class.FromType(GetType()); } }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public static explicit operator string(Object value)
        {
            return value?.ToString();
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }

    public class Class : Object
    {
        private Class(Type type)
        {
            Name = type.FullName;
        }

        public string Name { get; }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path)
        {
            FilePath = path;
        }

        internal string FilePath { get; }
    }

    public class FileInputStream : Java.Lang.Object
    {
        public FileInputStream(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                throw new FileNotFoundException(path + ": open failed: ENOENT (No such file or directory)");
            }
            FD = new FileDescriptor(path);
        }

        public FileDescriptor FD { get; }

        /// <summary>Nothing to close: the stand-in stream holds only its path, no open file.</summary>
        public void Close() { }
    }

    /// <summary>
    /// A path on the device's storage; listing is sorted by name.
    /// </summary>
    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string path)
        {
            this.path = path.Length > 1 ? path.TrimEnd('/') : path;
        }

        public string AbsolutePath { get { return System.IO.Path.GetFullPath(path); } }
        public string Path { get { return path; } }
        public string Name { get { return System.IO.Path.GetFileName(path); } }
        public string Parent { get { return System.IO.Path.GetDirectoryName(AbsolutePath); } }
        public File ParentFile { get { return Parent == null ? null : new File(Parent); } }
        public bool IsDirectory { get { return Directory.Exists(path); } }
        public bool IsFile { get { return System.IO.File.Exists(path); } }
        public bool Exists() { return IsDirectory || IsFile; }
        /// <summary>
        /// This always returns true, unlike java.io.File, which returns false when the directory
        /// already exists or could not be made.
        /// </summary>
        public bool Mkdirs() { Directory.CreateDirectory(path); return true; }

        public File[] ListFiles()
        {
            if (!IsDirectory)
            {
                return null;
            }
            return Directory.EnumerateFileSystemEntries(path).OrderBy(entry => entry, StringComparer.Ordinal)
                .Select(entry => new File(entry)).ToArray();
        }

        public Task<File[]> ListFilesAsync()
        {
            return Task.FromResult(ListFiles());
        }

        public override string ToString()
        {
            return path;
        }
    }
}
