/*
 * Keeps application settings as a string-keyed dictionary held in memory and copied into
 * Akavache's UserAccount cache. Initialize must finish before any other member is used, because it
 * creates the in-memory dictionary and fills it from every key in the cache. If the cache holds no
 * keys, it moves values over from the IsolatedStorage settings file, flushes the cache and then
 * deletes that file. Add, Remove and Clear change the dictionary, mirror the change into the cache
 * and start a flush without waiting for it. The indexer setters write to the cache but start no
 * flush.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using Akavache;

namespace IxsaZo.Support
{
    public sealed class SettingsStorage : IDictionary<string, object>, IDictionary
    {
        /// <summary>
        /// A single shared instance. The constructor is internal, so code outside the assembly
        /// reaches the storage only through this property.
        /// </summary>
        public static SettingsStorage ApplicationSettings { get; } = new SettingsStorage();

        private const string LegacyLocalSetttingsFile = "__LocalSettings";

        private readonly Logger logger = LogManager.GetLogger("SettingsStorage");

        /// <summary>
        /// Null until Initialize runs, so any dictionary member called earlier throws
        /// NullReferenceException.
        /// </summary>
        private Dictionary<string, object> settings;

        /// <summary>
        /// True only while an Initialize call is running. A second call made before the first one
        /// completes is rejected.
        /// </summary>
        private bool initializing;

        private bool initialized;

        internal SettingsStorage()
        {
        }

        /// <summary>
        /// Loads the settings from the application's storage
        /// </summary>
        public async Task Initialize(string applicationName)
        {
            // Calls made after a successful initialization return at once, so calling Initialize
            // again is harmless.
            if (initialized)
                return;

            if (initializing)
                throw new InvalidOperationException("Only one caller can initialize the SettingsStorage at once");

            // The finally block clears this flag even when loading throws. Because initialized
            // stays false in that case, a later call can retry.
            initializing = true;

            try
            {
            settings = new Dictionary<string, object>();
            // The application name must be set before BlobCache.UserAccount is used, since it
            // tells Akavache where the cache is stored.
            BlobCache.ApplicationName = applicationName;

            var keys = (await BlobCache.UserAccount.GetAllKeys()).ToList();

            var i = 0;
            foreach (var key in keys)
            {
                // Values are read back as object. Each key is read in turn, and a read that fails
                // ends Initialize with that error.
                settings[key] = await BlobCache.UserAccount.GetObject<object>(key);
                i++;
            }

            logger.Debug("Loaded {0} settings: {1}", i, string.Join(", ", keys));

            // Migration runs only when the cache has no keys at all. For example, 0 keys loaded
            // leads to migration, while 1 or more means the legacy file is never checked.
            if (i == 0)
            {
                logger.Info("No settings found with Akavache, attempting to migrate settings from IsolatedStorageSettings.");
                await MigrateIsolatedStorageSettings();
            }

            logger.Info("Finished initializing.");

            initialized = true;
            }
            finally
            {
                initializing = false;
            }
        }

        private async Task MigrateIsolatedStorageSettings()
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(LegacyLocalSetttingsFile))
            {
                logger.Info("Migrate: no IsolatedStorageSettings file found, aborting");
                return;
            }

            using (var file = store.OpenFile(LegacyLocalSetttingsFile, FileMode.Open))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                try
                {
                    var oldSettings = (Dictionary<string, object>)serializer.ReadObject(file);
                    var keys = oldSettings.Keys.ToList();
                    // Goes through the public indexer, so each old value is written to both the
                    // dictionary and the cache. The flush further down persists them.
                    keys.ForEach(key => this[key] = oldSettings[key]);
                    logger.Info("Migrated {0} settings.", keys.Count);
                }
                catch (XmlException ex)
                {
                    // A legacy file that can't be read is logged and skipped. Execution still goes
                    // on to the flush and to deleting the file, so the old values are lost.
                    logger.WarnException("Couldn't read existing settings", ex);
                }
            }

            await SaveAwaitable();
            logger.Info("Deleting IsolatedStorageSettings file.");
            // Runs after the using block has closed the file, and only after the flush has
            // finished.
            store.DeleteFile(LegacyLocalSetttingsFile);

            logger.Info("Finished migrating settings.");
        }

        /// <summary>
        /// Equivalent to <see cref="IsolatedStorageSettings.Save" />
        /// Saves all the varibles to Akavache
        /// </summary>
        public async Task Save() => 
            await SaveAwaitable();

        /// <summary>
        /// Returns the cache's Flush observable. Save awaits it, and callers can also subscribe to
        /// it directly.
        /// </summary>
        public IObservable<Unit> SaveAwaitable()
        {
            logger.Debug("Ensuring settings are saved");
            return BlobCache.UserAccount.Flush();
        }

        void IDictionary.Clear()
        {
            settings.Clear();
            BlobCache.UserAccount.InvalidateAll();
            // The flush is started on the thread pool and its task is discarded, so callers don't
            // wait for it and any error it raises doesn't reach them.
            Task.Run(async () => await Save()).ConfigureAwait(false);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator() => 
            settings.GetEnumerator();

        public void Remove(object key)
        {
            var safeKey = ExtractKey(key);
            // A key that is not a string is ignored here. Contains, Add and the IDictionary
            // indexer setter throw ArgumentException for such a key instead.
            if (safeKey == null)
                return;

            settings.Remove(safeKey);
            BlobCache.UserAccount.Invalidate(safeKey);

            Task.Run(async () => await Save()).ConfigureAwait(false);
        }

        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() =>
            settings.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() =>
            settings.GetEnumerator();

        public void Add(KeyValuePair<string, object> item)
        {
            var key = item.Key;
            var value = item.Value;

            // Dictionary.Add throws on a duplicate key before the cache is touched, so the
            // in-memory dictionary and the cache stay in step.
            settings.Add(key, value);
            BlobCache.UserAccount.InsertObject(key, value);

            Task.Run(async () => await Save()).ConfigureAwait(false);
        }

        public bool Contains(object key)
        {
            var safeKey = ExtractKey(key);
            if (safeKey == null)
                throw new ArgumentException("key");

            return settings.ContainsKey(safeKey);
        }

        public void Add(object key, object value)
        {
            var safeKey = ExtractKey(key);
            if (safeKey == null)
                throw new ArgumentException("key");

            settings.Add(safeKey, value);
            BlobCache.UserAccount.InsertObject(safeKey, value);

            Task.Run(async () => await Save()).ConfigureAwait(false);
        }

        void ICollection<KeyValuePair<string, object>>.Clear()
        {
            settings.Clear();
            BlobCache.UserAccount.InvalidateAll();

            Task.Run(async () => await Save()).ConfigureAwait(false);
        }

        public bool Contains(KeyValuePair<string, object> item) =>
            settings.ContainsKey(item.Key) && Equals(settings[item.Key], item.Value);

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) =>
            ((ICollection<KeyValuePair<string, object>>)settings).CopyTo(array, arrayIndex);

        public bool Remove(KeyValuePair<string, object> item)
        {
            if (!Contains(item))
                return false;

            // The cache entry is invalidated and the flush is started before the key leaves the
            // dictionary. The return value comes from that final removal.
            BlobCache.UserAccount.InvalidateObject<object>(item.Key);

            Task.Run(async () => await Save()).ConfigureAwait(false);
            return settings.Remove(item.Key);
        }

        public void CopyTo(Array array, int index) =>
            ((ICollection)settings).CopyTo(array, index);

        public bool ContainsKey(string key) =>
            settings.ContainsKey(key);

        public void Add(string key, object value)
        {
            if (key == null)
                throw new ArgumentException("key");

            settings.Add(key, value);
            BlobCache.UserAccount.InsertObject(key, value);

            Task.Run(async () => await Save()).ConfigureAwait(false);
        }

        public bool Remove(string key)
        {
            if (!settings.ContainsKey(key))
                return false;

            BlobCache.UserAccount.InvalidateObject<object>(key);

            Task.Run(async () => await Save()).ConfigureAwait(false);
            return settings.Remove(key);
        }

        public bool TryGetValue(string key, out object value) =>
            settings.TryGetValue(key, out value);

        /// <summary>
        /// A key that is not a string becomes null, and each caller decides whether to ignore it or
        /// throw.
        /// </summary>
        private static string ExtractKey([NotNull] object key) =>
            key as string;

        int ICollection.Count => settings.Count;

        int ICollection<KeyValuePair<string, object>>.Count => settings.Count;

        const string notificationDialogAttemptsKey = "notificationDialogAttemptKey";
        /// <summary>
        /// Not read anywhere in this class. It is public so that other code can compare it with
        /// NotificationDialogAttempts.
        /// </summary>
        public const long notificationDialogAttemptsCount = 5;

        /// <summary>
        /// A counter kept under a fixed settings key. It reads as 0 while the key is missing.
        /// </summary>
        public long NotificationDialogAttempts
        {
            get
            {
                long count = 0;
                // Because count is a long, this resolves to the generic TryGetValue<long>, which
                // unboxes the stored value. When the key is missing, count keeps its default of 0.
                TryGetValue(notificationDialogAttemptsKey, out count);
                return count;
            }
            set
            {
                // Done as Remove followed by Add because Add throws on an existing key. Each of
                // the two calls starts its own flush.
                Remove(notificationDialogAttemptsKey);
                Add(notificationDialogAttemptsKey, value);
            }
        }

        ICollection IDictionary.Values => settings.Values;

        bool IDictionary.IsReadOnly => false;

        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        ICollection<string> IDictionary<string, object>.Keys => settings.Keys;

        ICollection IDictionary.Keys => settings.Keys;

        ICollection<object> IDictionary<string, object>.Values => settings.Values;

        object IDictionary.this[object key]
        {
            get
            {
                var safeKey = ExtractKey(key);
                // A non-string key reads as null. A string key that is missing still throws
                // KeyNotFoundException from the dictionary.
                return safeKey != null ? settings[safeKey] : null;
            }
            set
            {
                var safeKey = ExtractKey(key);
                if (safeKey == null)
                    throw new ArgumentException("key");

                // Unlike Add, the setter overwrites any existing value and writes it to the cache,
                // but it doesn't start a flush.
                settings[safeKey] = value;
                BlobCache.UserAccount.InsertObject(safeKey, value);
            }
        }

        object IDictionary<string, object>.this[string key]
        {
            get
            {
                return settings[key];
            }
            set
            {
                settings[key] = value;
                BlobCache.UserAccount.InsertObject(key, value);
            }
        }

        /// <summary>
        /// Gets or sets the value for a given key
        /// </summary>
        public object this[string key]
        {
            get => settings[key];
            set
            {
                settings[key] = value;
                BlobCache.UserAccount.InsertObject(key, value);
            }
        }

        public object SyncRoot => ((ICollection)settings).SyncRoot;

        public bool IsSynchronized => ((ICollection)settings).IsSynchronized;

        public bool IsFixedSize => false;

        public bool TryGetValue<T>(string key, out T value)
        {
            object obj;
            if (!settings.TryGetValue(key, out obj))
            {
                value = default(T);
                return false;
            }

            // This is a direct cast, so it succeeds only when the stored object is of type T, or
            // for value types when it is a boxed T.
            value = (T)obj;
            return true;
        }
    }
}
