/*
 * Keeps bitmap drawables in memory, keyed by string, in an Android LruCache that counts size in
 * kilobytes, so the budget and each entry's SizeOf use the same unit. Once the total passes the
 * budget, the least recently used entries are evicted.
 */
using IxsaZo.Logging;
using Android.Graphics.Drawables;
using Android.Support.V4.Util;
using Java.Lang;

namespace IxsaZo.Android.Support
{
    public class BitmapCache
    {
        private readonly BitmapLruCache lruCache;
        private readonly Logger logger = LogManager.GetLogger("BitmapCache");

        public BitmapCache()
        {
            // The budget is one eighth of the heap limit, in KB. A 256 MB limit gives 268435456 /
            // 1024 / 8 = 32768 KB.
            var maxCacheSize = (int) Runtime.GetRuntime().MaxMemory()/1024/8;
            logger.Debug("Bitmap cache created with size {0}KB", maxCacheSize);
            lruCache = new BitmapLruCache(maxCacheSize);
        }

        public void Put(string key, BitmapDrawable bitmapDrawable)
        {
            // An existing entry is kept, not replaced, and this Get also marks it as recently
            // used.
            if (Get(key) != null)
            {
                return;
            }
            
            lruCache.Put(key, bitmapDrawable);
            var approxBitmapSize = bitmapDrawable.Bitmap.ByteCount/1024;
            logger.Trace("Bitmap cached (size {0} KB, cache size: {1} KB / {2} KB", approxBitmapSize, lruCache.Size(), lruCache.MaxSize());
        }

        public BitmapDrawable Get(string key)
        {
            return (BitmapDrawable) lruCache.Get(key);
        }

        public void Clear()
        {
            lruCache.EvictAll();
            logger.Debug("All cached bitmaps evicted");
            System.GC.Collect(0);
        }

        class BitmapLruCache : LruCache
        {
            public BitmapLruCache(int maxSize) : base(maxSize)
            {
            }

            protected override int SizeOf (Object key, Object value)
            {
                // Both raw bitmaps and drawables are sized. Anything else, and any bitmap under 1
                // KB, counts as zero toward the budget.
                var bitmap = value as global::Android.Graphics.Bitmap ?? (value as BitmapDrawable)?.Bitmap;
                if (bitmap != null)
                {
                    return bitmap.ByteCount/1024;
                }
                return 0;
            }
        }
    }
}
