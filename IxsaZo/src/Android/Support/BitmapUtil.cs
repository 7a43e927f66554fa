using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V8.Renderscript;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using Debug = System.Diagnostics.Debug;
using Math = System.Math;

namespace IxsaZo.Android.Support
{
    /// <summary>
    /// Decodes bitmaps in two passes: first bounds only, then a subsampled decode. Returns null
    /// when memory is short and low quality isn't allowed.
    /// </summary>
    public static class BitmapUtil
    {
        private static readonly Logger Logger = LogManager.GetLogger("BitmapUtil");

        /// <summary>
        /// Blurs the image using Android's Renderscript libraries.
        /// This will return a blurred version of the given bitmap, but will not
        /// take ownership of the passed bitmap or destroy it or in any way affect
        /// its lifetime.
        /// This method requires a Context. You can pass in an Activity, a Service, etc.
        /// </summary>
        public static Bitmap CreateBlurredImage (Context context, Bitmap originalBitmap, float blurRadius)
        {
            // Blurs at half size in each dimension, so the result has a quarter of the pixels. A
            // 1000x600 source gives a 500x300 blurred bitmap.
            var scaledBitmap = Bitmap.CreateScaledBitmap (originalBitmap, originalBitmap.Width / 2, originalBitmap.Height / 2, true);
            // Filtering is off here because this bitmap only receives the blurred pixels that
            // CopyTo writes over it.
            var outputBitmap = Bitmap.CreateScaledBitmap (originalBitmap, originalBitmap.Width / 2, originalBitmap.Height / 2, false);

            var renderScript = RenderScript.Create (context);

            // https://developer.android.com/reference/android/renderscript/Allocation
            // See for some more excellent details:
            // https://developer.android.com/guide/topics/renderscript/migrate#intrinsic-toolkit-functions
            var input = Allocation.CreateFromBitmap (renderScript, scaledBitmap, Allocation.MipmapControl.MipmapFull, Allocation.UsageScript);
            // Output uses the same type as the input, so it has the same dimensions and element
            // layout, and CopyTo fits the half-size bitmap.
            var output = Allocation.CreateTyped (renderScript, input.Type);

            // Adjust the radius to decrease or increase "blur."
            // Radius can be between 0 and 25 (exclusive) 
            // http://stackoverflow.com/questions/2067955/fast-bitmap-blur-for-android-sdk/2091490#2091490
            var scriptIntrinsicBlur = ScriptIntrinsicBlur.Create (renderScript, global::Android.Support.V8.Renderscript.Element.U8_4 (renderScript));
            scriptIntrinsicBlur.SetInput (input);
            scriptIntrinsicBlur.SetRadius (blurRadius);
            scriptIntrinsicBlur.ForEach (output);

            // Pulls the output (blurred) into the target bitmap that we return.
            output.CopyTo (outputBitmap);

            // Only the allocations are destroyed here. The RenderScript context, the blur script
            // and scaledBitmap are left for the garbage collector.
            input.Destroy ();
            output.Destroy ();

            return outputBitmap;
        }

        /// <summary>
        /// From a MemorySafe standpoint, we're OK with one of these for image URI's : 
        /// - content://
        /// - file:///
        /// - isostore:///
        /// - Any of the other formats you get via https://developer.xamarin.com/releases/android/2015/10/29/android_-_using_the_share_apis/#Receiving_shared_data
        /// 
        /// See for more details:
        /// https://developer.android.com/reference/android/graphics/BitmapFactory.html
        /// </summary>
        [CanBeNull]
        public static Bitmap ImageFromLocalUri (Uri uri, int goalWidth = 0, int goalHeight = 0)
        {
            if (uri == null)
                return null;

            // Only "isostore", "asset", "file" and "content" schemes give a stream, so any other scheme returns null.
            return MemorySafeBitmapDecode (uri, goalWidth, goalHeight);
        }

        [CanBeNull]
        public static Bitmap MemorySafeBitmapDecode (global::Android.Content.Res.Resources resources, int imageResourceId, int goalWidth = 0, int goalHeight = 0, bool allowLowQuality = false)
        {
            // InJustDecodeBounds fills OutWidth and OutHeight without allocating pixels, which
            // lets the sample size be picked before the real decode.
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};
            Debug.Assert (options != null);

            BitmapFactory.DecodeResource (resources, imageResourceId, options);

            var sampleOptions = GetSampleOptionsForScaledBitmap (options, goalWidth, goalHeight, allowLowQuality);
            if (sampleOptions != null)
            {
                // The real decode needs a fresh Options object. Reusing the bounds-only one would
                // decode dimensions again and give no bitmap.
                Debug.Assert (sampleOptions != options);
                return BitmapFactory.DecodeResource (resources, imageResourceId, sampleOptions);
            }

            return null;
        }

        /// <summary>
        /// From a MemorySafe standpoint, we're OK with one of these for image URI's : 
        /// - content://
        /// - file:///
        /// - isostore:///
        /// - Any of the other formats you get via https://developer.xamarin.com/releases/android/2015/10/29/android_-_using_the_share_apis/#Receiving_shared_data
        /// 
        /// See for more details:
        /// https://developer.android.com/reference/android/graphics/BitmapFactory.html
        /// </summary>
        [CanBeNull]
        public static Bitmap MemorySafeBitmapDecode (
            Uri localUri, int goalWidth = 0, int goalHeight = 0, bool allowLowQuality = false)
        {
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};
            Debug.Assert (options != null);

            // http://developer.android.com/training/displaying-bitmaps/load-bitmap.html

            // iOS dude, I'm looking at you.  Why oh why aren't things consistent?  Isostore? Really?
            using (var imageSourceStream = GetLocalStream (localUri))
            {
                if (imageSourceStream == null)
                    return null;

                BitmapFactory.DecodeStream (imageSourceStream, null, options);
            }

            var sampleOptions = GetSampleOptionsForScaledBitmap (options, goalWidth, goalHeight, allowLowQuality);
            if (sampleOptions != null)
            {
                Debug.Assert (sampleOptions != options);
                // The stream is reopened because the first pass read it to the end. Between the
                // passes the file can vanish, which gives null.
                using (var imageSourceStream = GetLocalStream (localUri))
                {
                    return imageSourceStream == null
                               ? null :
                               BitmapFactory.DecodeStream (imageSourceStream, null, sampleOptions);
                }
            }

            return null;
        }

        [CanBeNull]
        public static Bitmap MemorySafeBitmapDecode (
            string filePath, int goalWidth = 0, int goalHeight = 0, bool allowLowQuality = false)
        {
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};
            Debug.Assert (options != null);

            // http://developer.android.com/training/displaying-bitmaps/load-bitmap.html
            BitmapFactory.DecodeFile (filePath, options);

            var sampleOptions = GetSampleOptionsForScaledBitmap (options, goalWidth, goalHeight, allowLowQuality);
            if (sampleOptions != null)
            {
                Debug.Assert (sampleOptions != options);
                return BitmapFactory.DecodeFile (filePath, sampleOptions);
            }

            return null;
        }

        /// <summary>
        /// From a MemorySafe standpoint, we're OK with one of these for image URI's : 
        /// - content://
        /// - file:///
        /// - isostore:///
        /// - Any of the other formats you get via https://developer.xamarin.com/releases/android/2015/10/29/android_-_using_the_share_apis/#Receiving_shared_data
        /// 
        /// See for more details:
        /// https://developer.android.com/reference/android/graphics/BitmapFactory.html
        /// </summary>
        [CanBeNull]
        public static Bitmap MemorySafeBitmapDecode (
            byte[] byteArray, int goalWidth = 0, int goalHeight = 0, bool allowLowQuality = false)
        {
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};
            Debug.Assert (options != null);

            // http://developer.android.com/training/displaying-bitmaps/load-bitmap.html
            BitmapFactory.DecodeByteArray (byteArray, 0, byteArray.Length, options);

            var sampleOptions = GetSampleOptionsForScaledBitmap (options, goalWidth, goalHeight, allowLowQuality);
            if (sampleOptions != null)
            {
                Debug.Assert (sampleOptions != options);
                return BitmapFactory.DecodeByteArray (byteArray, 0, byteArray.Length, sampleOptions);
            }

            return null;
        }

        /// <summary>
        /// Assumes 4 bytes per pixel (ARGB_8888). A 1000x1000 image needs 4,000,000 bytes.
        /// </summary>
        public static bool HaveEnoughMemoryForBitmap (int width, int height)
        {
            // https://developer.android.com/reference/android/graphics/Bitmap.Config.htm#ARGB_8888
            var bitmapSpaceRequired = width * height * 4;

            // http://developer.android.com/reference/android/os/Debug.html#getNativeHeapAllocatedSize()
            var nativeSpaceAlreadyUsed = global::Android.OS.Debug.NativeHeapAllocatedSize;

            // We want to have a little extra room available after our bitmap space requirement, whatever that is.
            var minimumExtraMemory = Math.Max (4*1024*1024, Java.Lang.Runtime.GetRuntime ().MaxMemory () * 0.1); // Fixed or percentage, whichever's more.

            // We don't want to blow past our Max Memory limit.
            return bitmapSpaceRequired + nativeSpaceAlreadyUsed + minimumExtraMemory < Java.Lang.Runtime.GetRuntime ().MaxMemory ();
        }

        private static Stream GetLocalStream ([NotNull] Uri uri)
        {
            var localFileName = uri.AbsolutePath;
            // Scheme matching is case-sensitive, and the absolute path is used as the storage or
            // asset name.
            switch (uri.Scheme)
            {
                case "isostore": // Windows Azure Mobile Service Pull
                    var isolatedStorageFileStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForDomain ();
                    if (isolatedStorageFileStore.FileExists (localFileName))
                        return new System.IO.IsolatedStorage.IsolatedStorageFileStream(
                            localFileName,
                            FileMode.Open,
                            FileAccess.Read,
                            isolatedStorageFileStore);
                    break;

                // Assets.Open throws, not returns null, when the asset is missing.
                case "asset":
                    var assetStream = Application.Instance.Assets.Open(localFileName);
                    return assetStream;

                case "file":
                    return File.Exists (uri.LocalPath) ? File.OpenRead (uri.LocalPath) : null;

                case "content":
                    return Application.Instance.ContentResolver.OpenInputStream (global::Android.Net.Uri.Parse (uri.ToString ()));
            }
            return null;
        }

        private static BitmapFactory.Options GetSampleOptionsForScaledBitmap (
            BitmapFactory.Options options,
            int goalWidth,
            int goalHeight,
            bool allowLowQuality)
        {
            var outWidth = options.OutWidth;
            var outHeight = options.OutHeight;

            var sampleOptions = new BitmapFactory.Options();
            // Stays at 1 (full resolution) unless a goal size or low memory raises it.
            sampleOptions.InSampleSize = 1; // Subsampling Factor: We iterate over this and update the numbers below as we go to find a TARGET size for the Bitmap we're delivering.
            sampleOptions.InPreferredConfig = Bitmap.Config.Argb8888; // Slightly higher fidelity than the RGB_565 we used initially.

            // We've decided to respect a "Desired Size" for scaling the Bitmap.  
            // I have no idea if this will fix anything, but at least it's defensible coding, and resolving a scary null case.
            if (goalWidth > 0 && goalHeight > 0)
            {
                // outWidth and outHeight are then divided to estimate the decoded size for the
                // memory check. 4000/4 gives 1000.
                sampleOptions.InSampleSize = CalculateSampleSize (options.OutWidth, options.OutHeight, goalWidth, goalHeight);

                // In our new, smaller Sample...options, the lower-res image will have these OutHeight, OutWidth values.
                outWidth  /= sampleOptions.InSampleSize;
                outHeight /= sampleOptions.InSampleSize;
            }
            else if (goalWidth*goalHeight != 0)
            {
                // Throws only when exactly one goal dimension is zero. Negative values pass the
                // product test and skip scaling.
                throw new ArgumentOutOfRangeException (
                    goalWidth != 0 ? "goalWidth" : "goalHeight",
                    "MemorySafeBitmapDecodeStream: goalWidth and goalHeight should either be both zero or both non-zero.");
            }

            if (HaveEnoughMemoryForBitmap (outWidth, outHeight))
                return sampleOptions;

            if (allowLowQuality == false)
                return null; // We don't have enough memory, we aren't using a reduced quality, so give up.

            // We don't have enough memory but we want the image, so reduce the memory space used for the image as a Hail Mary pass.
		    Logger.Info("GetSampleOptionsForScaledBitmap: Reducing quality to attempt to fit in available memory.");

            // Each pass doubles the sample size and halves both sides, so memory drops by about 4x
            // each time. If a side reaches 0 and the check still fails, no sample size helps, so null is returned.
            do
            {
                if (outWidth == 0 || outHeight == 0)
                    return null;

                // Sample should be a multiple of 2. Even/Odd might not mean what you think, necessarily.
                sampleOptions.InSampleSize *= 2;
                outWidth  /= 2;
                outHeight /= 2;
            }
            while (HaveEnoughMemoryForBitmap(outWidth, outHeight) == false);

            // Now, the memory requirement is fulfilled but we've altered our sampleOptions.InSampleSize to our lesser-quality constraints.
            return sampleOptions;
        }

        /// <summary>
        /// Returns the largest power of two that is at most the smaller of the width and height
        /// ratios. It is 1 unless both dimensions are at least twice their goal. For 4000x3000 with
        /// goal 500x500 the ratio is min(8, 6) = 6, giving 4.
        /// </summary>
        private static int CalculateSampleSize (int iW, int iH, int gW, int gH)
        {
            int resampleSize; // Subsampling Factor

            if (iW < gW * 2 || iH < gH * 2)
                resampleSize = 1;
            else
            {
                var heightRatio = (int) Math.Min (iW / (float) gW, iH / (float) gH);

                // Doubles while the next power of two still fits in the ratio. The empty body is
                // intended.
                for (resampleSize = 1; heightRatio >= (resampleSize * 2); resampleSize *= 2) ;
            }

            return resampleSize;
        }
    }
}
