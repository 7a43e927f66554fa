/*
 * Fetches a decoded image through the Fresco pipeline and returns a copy of it as a Bitmap task.
 * LoadBitmapAsync builds a request from the URL and subscribes a BitmapDataSubscriber, whose
 * callback completes a TaskCompletionSource. GetResultBitmap then turns the delivered bitmap into
 * the result. A failure, a missing bitmap and a recycled bitmap all complete the task with null
 * rather than faulting it.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Net;
using IxsaZo.Logging;
using Com.Facebook.Datasource;
using Com.Facebook.Drawee.Backends.Pipeline;
using Com.Facebook.Imagepipeline.Core;
using Com.Facebook.Imagepipeline.Datasource;
using Com.Facebook.Imagepipeline.Image;
using Com.Facebook.Imagepipeline.Request;
using Java.Util.Concurrent;
using JavaLangObject = Java.Lang.Object;
using Context = Android.Content.Context;
using Android.Support.Annotation;

namespace IxsaZo.Android.ProgressiveImage
{
    public class FrescoBitmapLoader
    {
        private readonly Logger logger = LogManager.GetLogger("FrescoBitmapLoader");
        /// <summary>
        /// Static, so every loader instance delivers its subscriber callbacks on this one shared
        /// thread, one after another.
        /// </summary>
        private static readonly IExecutorService executorService = Executors.NewSingleThreadExecutor();

        public Task<Bitmap> LoadBitmapAsync(Context context, string scaledImageUrl)
        {
            logger.Debug("Getting bitmap for " + scaledImageUrl);

            // Task.Run unwraps the inner Task<Bitmap>, so the returned task completes when the
            // subscriber calls back, not when this lambda returns.
            return Task.Run(() =>
            {
                var taskCompletionSource = new TaskCompletionSource<Bitmap>();

                var imagePipeline = Fresco.ImagePipeline;
                var imageRequestBuilder = ImageRequestBuilder.NewBuilderWithSource(global::Android.Net.Uri.Parse(scaledImageUrl));

                imagePipeline.FetchDecodedImage(imageRequestBuilder.Build(), (JavaLangObject)context)
                    .Subscribe(new BitmapDataSubscriber(bitmap =>
                    {
                        // GetResultBitmap runs synchronously inside the callback, so the copy is
                        // made before the callback returns.
                        taskCompletionSource.SetResult(GetResultBitmap(bitmap));
                    }), executorService);

                return taskCompletionSource.Task;
            });
        }

        [Nullable]
        private static Bitmap GetResultBitmap([Nullable] Bitmap loadedBitmap)
        {
            if (loadedBitmap == null || loadedBitmap.IsRecycled)
                return null;

            // The pipeline owns the loaded bitmap, so the caller gets its own copy.
            return loadedBitmap.Copy(loadedBitmap.GetConfig() ?? Bitmap.Config.Argb8888, false);
        }

        private class BitmapDataSubscriber : BaseBitmapDataSubscriber
        {
            private Action<Bitmap> ResultAction { get; }

            public BitmapDataSubscriber(Action<Bitmap> resultAction)
            {
                ResultAction = resultAction;
            }

            /// <summary>
            /// Failure reports null, which GetResultBitmap passes through, so the task ends with a
            /// null result instead of an exception.
            /// </summary>
            protected override void OnFailureImpl(IDataSource dataSource)
            {
                ResultAction?.Invoke(null);
            }

            protected override void OnNewResultImpl([Nullable] Bitmap bitmap)
            {
                ResultAction?.Invoke(bitmap);
            }
        }
    }
}
