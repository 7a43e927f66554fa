// Stand-in for Mono.Android's Java.IO namespace: a File names a path of the host's file system; writers
// write nothing.
namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public abstract class Writer : Java.Lang.Object
    {
        public virtual void Write(string str) { }
        public virtual void Close() { }
    }

    public class FileWriter : Writer
    {
        /// <summary>
        /// Unlike Java's FileWriter, which opens or creates the file and throws when it cannot,
        /// this stub never touches the disk and ignores append.
        /// </summary>
        public FileWriter(File file, bool append) { }
    }

    public class BufferedWriter : Writer
    {
        public BufferedWriter(Writer @out) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            AbsolutePath = System.IO.Path.GetFullPath(pathname);
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child))
        {
        }

        public string AbsolutePath { get; }
        public string Path => AbsolutePath;

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        public bool Mkdirs() => System.IO.Directory.CreateDirectory(AbsolutePath).Exists;
        /// <summary>
        /// Always true in this stub, unlike Java, where it is false for a missing or unwritable
        /// path.
        /// </summary>
        public bool CanWrite() => true;
        public bool CreateNewFile()
        {
            if (Exists()) return false;
            System.IO.File.WriteAllBytes(AbsolutePath, new byte[0]);
            return true;
        }
        public bool Delete()
        {
            if (!System.IO.File.Exists(AbsolutePath)) return false;
            System.IO.File.Delete(AbsolutePath);
            return true;
        }
    }
}
