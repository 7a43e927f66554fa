// Stand-in for Mono.Android's Android.Content namespace, plain bodies.
using System;
using System.IO;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        /// <summary>
        /// The app's private files live under the host program's folder.
        /// </summary>
        public virtual Java.IO.File FilesDir
        {
            get
            {
                var path = Path.Combine(AppContext.BaseDirectory, "app-data", "files");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;
    }

    public class ContextWrapper : Context
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
