// Small working replacement for Akavache's BlobCache.UserAccount: a key-value store of objects, kept
// in memory and mirrored to a JSON file under the app's data folder (each entry keeps its runtime
// type, so an object comes back as the type it was stored as).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<IEnumerable<string>> GetAllKeys();
        IObservable<T> GetObject<T>(string key);
        IObservable<Unit> InsertObject<T>(string key, T value);
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateObject<T>(string key);
        IObservable<Unit> InvalidateAll();
        IObservable<Unit> Flush();
    }

    public static class BlobCache
    {
        private static IBlobCache userAccount;

        public static string ApplicationName { get; set; }

        public static IBlobCache UserAccount =>
            userAccount ?? (userAccount = new FileBackedBlobCache(Path.Combine(
                Android.App.Application.Context.FilesDir.AbsolutePath, ApplicationName ?? "Default", "UserAccount.json")));

        private sealed class FileBackedBlobCache : IBlobCache
        {
            private readonly object sync = new object();
            private readonly string path;
            private readonly Dictionary<string, Entry> entries;

            public FileBackedBlobCache(string path)
            {
                this.path = path;
                entries = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? new Dictionary<string, Entry>()
                    : new Dictionary<string, Entry>();
            }

            public IObservable<IEnumerable<string>> GetAllKeys()
            {
                lock (sync) return Observable.Return(entries.Keys.ToList().AsEnumerable());
            }

            public IObservable<T> GetObject<T>(string key)
            {
                lock (sync)
                {
                    if (!entries.TryGetValue(key, out var entry))
                        return Observable.Throw<T>(new KeyNotFoundException(key));
                    var type = entry.Type == null ? typeof(T) : Type.GetType(entry.Type) ?? typeof(T);
                    return Observable.Return((T)entry.Value?.ToObject(type));
                }
            }

            public IObservable<Unit> InsertObject<T>(string key, T value)
            {
                lock (sync)
                {
                    entries[key] = new Entry
                    {
                        Type = value?.GetType().AssemblyQualifiedName,
                        Value = value == null ? null : JToken.FromObject(value)
                    };
                }
                return Observable.Return(Unit.Default);
            }

            public IObservable<Unit> Invalidate(string key)
            {
                lock (sync) entries.Remove(key);
                return Observable.Return(Unit.Default);
            }

            public IObservable<Unit> InvalidateObject<T>(string key) => Invalidate(key);

            public IObservable<Unit> InvalidateAll()
            {
                lock (sync) entries.Clear();
                return Observable.Return(Unit.Default);
            }

            /// <summary>
            /// Only here is the file written: inserts and removals with no later Flush are lost
            /// when the process ends, whereas Akavache's own caches persist them without one.
            /// </summary>
            public IObservable<Unit> Flush()
            {
                lock (sync)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, JsonConvert.SerializeObject(entries));
                }
                return Observable.Return(Unit.Default);
            }

            private sealed class Entry
            {
                public string Type { get; set; }
                public JToken Value { get; set; }
            }
        }
    }
}
