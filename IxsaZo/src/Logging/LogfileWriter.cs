/*
 * Appends lines to a log file in the app's internal files directory and returns the file's full
 * contents on request. Every write and read holds the same lock. After each append, the file size
 * is checked, and once it reaches 50KB its oldest tenth is dropped by way of a temporary copy.
 */
using Android.App;
using System.IO;

namespace IxsaZo.Logging
{
    public static class LogfileWriter
    {
        private static readonly object Locker = new object();
        private const string LogFilename = "aaLog.txt";
        private const string TempLogFilename = "tempLog.txt";
        private const long MaxLogLength = 1024 * 50; // 50KB

        public static void AppendString(string logString)
        {
            // Null or empty strings are ignored, so no blank line is written for them.
            if (string.IsNullOrEmpty(logString)) return;
            var basePath = Application.Context.FilesDir.AbsolutePath;
            var path = Path.Combine(basePath, LogFilename);
            lock (Locker)
            {
                using (var writer = new StreamWriter(path, true))
                {
                    writer.WriteLine(logString);
                }
                // Truncation runs inside the lock, so no other append or read touches the file
                // while it is moved to the temporary name.
                MaybeTruncateFile();
            }
        }

        public static string GetLog()
        {
            var res = string.Empty;
            var basePath = Application.Context.FilesDir.AbsolutePath;
            var path = Path.Combine(basePath, LogFilename);
            lock (Locker)
            {
                // StreamReader needs the file to exist, so this throws if nothing has been
                // appended yet.
                using (var reader = new StreamReader(path))
                {
                    res = reader.ReadToEnd();
                }
            }
            return res;
        }

        private static void MaybeTruncateFile()
        {
            var basePath = Application.Context.FilesDir.AbsolutePath;
            var path = Path.Combine(basePath, LogFilename);
            var tempPath = Path.Combine(basePath, TempLogFilename);

            long fileLength = new FileInfo(path).Length;
            if (fileLength < MaxLogLength) return;
            // Example: at 51,200 bytes, the first 5,120 are skipped and about 46,080 are kept,
            // plus the banner. The cut is a byte offset, so the kept text can start mid-line.
            long bytesToSkip = fileLength / 10;

            // A leftover temporary file is removed first, because File.Move fails when the
            // destination exists.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
            // The file is moved aside, then its tail is copied back into a new file at the
            // original path.
            File.Move(path, tempPath);

            using (var fin = File.OpenRead(tempPath))
            using (var fout = File.OpenWrite(path))
            {
                fin.Position = bytesToSkip;
                var buffer = new byte[4096];
                while (fin.Read(buffer, 0, 4096) is int bytesRead && bytesRead > 0)
                {
                    fout.Write(buffer, 0, bytesRead);
                }
            }
            File.Delete(tempPath);

            // A banner marks where the older entries were dropped.
            using (var writer = new StreamWriter(path, true))
            {
                writer.WriteLine("************************************************");
                writer.WriteLine("log truncated");
                writer.WriteLine("************************************************");
            }
        }
    }
}
