/*
 * Loads images into FrescoProgressiveView targets through Fresco drawee controllers, either
 * through a LoadingQueueHandler (QueueImageLoading) or straight away (LoadImage). Both build a
 * LoadingRequest and reach StartLoading, which builds an image request, wraps the callbacks in a
 * ControllerListener and installs the new controller on the target. Only queued requests report
 * back to the queue. The notifyQueue flag gates a single FinishLoading call that success, failure
 * and controller release all share. Both entry points ignore a null url without calling any
 * callback.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using IxsaZo.Android.Views;
using IxsaZo.ImageNetworking;
using IxsaZo.Logging;
using Com.Facebook.Datasource;
using Com.Facebook.Drawee.Backends.Pipeline;
using Com.Facebook.Drawee.Controller;
using Com.Facebook.Drawee.Interfaces;
using Com.Facebook.Imagepipeline.Common;
using Com.Facebook.Imagepipeline.Image;
using Com.Facebook.Imagepipeline.Request;
using Java.Lang;

namespace IxsaZo.Android.ProgressiveImage
{
    public class ProgressiveImageDownloader
    {
        private static readonly Lazy<ProgressiveImageDownloader> Lazy = new Lazy<ProgressiveImageDownloader>(() => new ProgressiveImageDownloader());

        public static ProgressiveImageDownloader Instance => Lazy.Value;

        private readonly Logger logger = LogManager.GetLogger("ProgressiveImageDownloader");
        private readonly LoadingQueueHandler<LoadingRequest> queueHandler = new LoadingQueueHandler<LoadingRequest>();
        private readonly ImageUrlFormatRecognizer formatRecognizer = new ImageUrlFormatRecognizer();

        /// <summary>
        /// Private, so Instance is the only way in and every queued request shares one queue.
        /// </summary>
        private ProgressiveImageDownloader()
        {
            // Requests coming out of the queue are loaded with notifyQueue set, so they are
            // reported finished.
            queueHandler.OnReadyToLoad += request => StartLoading(request, true);
        }

        public void QueueImageLoading(string url, Priority priority, FrescoProgressiveView target, Action<Bitmap> onSuccess = null, Action onError = null)
        {
            if (url == null)
                return;

            queueHandler.StartLoading(new LoadingRequest
            {
                Url = url,
                Priority = priority,
                Target = target,
                OnSuccess = onSuccess,
                OnError = onError
            });
        }

        /// <summary>
        /// Skips the queue: StartLoading runs at once with notifyQueue false, so finish never calls
        /// FinishLoading for this request.
        /// </summary>
        public void LoadImage(string url, Priority priority, FrescoProgressiveView target, Action<Bitmap> onSuccess = null, Action onError = null)
        {
            if (url == null)
                return;

            StartLoading(new LoadingRequest
            {
                Url = url,
                Priority = priority,
                Target = target,
                OnSuccess = onSuccess,
                OnError = onError
            }, false);
        }

        private void StartLoading(LoadingRequest loadingRequest, bool notifyQueue)
        {
            logger.Debug($"Loading image: {loadingRequest.Url}. Priority: {loadingRequest.Priority}");

            // Progressive rendering is turned on only when the format recognizer treats the URL as
            // JPEG.
            var imageRequest = ImageRequestBuilder.NewBuilderWithSource(global::Android.Net.Uri.Parse(loadingRequest.Url))
                .SetProgressiveRenderingEnabled(formatRecognizer.IsJpeg(loadingRequest.Url))
                .SetRequestPriority(loadingRequest.Priority)
                .Build();

            // The three callbacks below share this flag through the closure. For example, a
            // success followed by a release calls FinishLoading once, not twice.
            var finished = false;
            Action finish = () =>
            {
                if (!notifyQueue || finished)
                    return;

                finished = true;
                queueHandler.FinishLoading(loadingRequest);
            };

            var controller = Fresco.NewDraweeControllerBuilder()
                .SetImageRequest(imageRequest)
                .SetOldController(loadingRequest.Target.Controller)
                .SetControllerListener(new ControllerListener(bitmap =>
                {
                    logger.Debug($"Loaded image: {loadingRequest.Url}. Priority: {loadingRequest.Priority}");

                    loadingRequest.OnSuccess?.Invoke(bitmap);

                    // Without FinishLoading the handler would keep the item as in flight, so
                    // success, failure and release all call it, once at most.
                    finish();
                }, () =>
                {
                    logger.Debug($"Failed to load image: {loadingRequest.Url}. Priority: {loadingRequest.Priority}");

                    loadingRequest.OnError?.Invoke();

                    finish();
                }) { OnReleased = finish })
                .Build();

            // The new controller replaces whatever the target held, and from here the listener's
            // callbacks drive how the request completes.
            loadingRequest.Target.Controller = controller;
        }

        private class ControllerListener : BaseControllerListener
        {
            private readonly Action<Bitmap> onSuccess;
            private readonly Action onError;
            private readonly Logger logger = LogManager.GetLogger("ControllerListener");

            public Action OnReleased { get; set; }

            public ControllerListener(Action<Bitmap> onSuccess, Action onError)
            {
                this.onSuccess = onSuccess;
                this.onError = onError;
            }

            public override void OnFinalImageSet(string id, Java.Lang.Object imageInfo, IAnimatable animatable)
            {
                base.OnFinalImageSet(id, imageInfo, animatable);

                logger.Debug("OnFinalImageSet " + id);

                // Only a CloseableStaticBitmap yields a bitmap; any other image type reaches
                // onSuccess as null.
                var resultBitmap = (imageInfo as CloseableStaticBitmap)?.UnderlyingBitmap;

                onSuccess?.Invoke(resultBitmap);
            }

            /// <summary>
            /// Covers failure of the final image only; the intermediate failures below just log and
            /// do not end the request.
            /// </summary>
            public override void OnFailure(string id, Throwable throwable)
            {
                base.OnFailure(id, throwable);

                onError?.Invoke();
            }

            public override void OnRelease(string id)
            {
                base.OnRelease(id);

                // Release also goes through finish, which covers a controller released before any
                // final success or failure.
                OnReleased?.Invoke();
            }

            public override void OnIntermediateImageFailed(string id, Throwable throwable)
            {
                base.OnIntermediateImageFailed(id, throwable);

                logger.Debug("OnIntermediateImageFailed " + id);
            }

            public override void OnIntermediateImageSet(string id, Java.Lang.Object imageInfo)
            {
                base.OnIntermediateImageSet(id, imageInfo);

                logger.Debug("OnIntermediateImageSet " + id);
            }
        }

        private class LoadingRequest
        {
            public string Url { get; set; }
            public Priority Priority { get; set; }
            public FrescoProgressiveView Target { get; set; }
            public Action<Bitmap> OnSuccess { get; set; }
            public Action OnError { get; set; }

            /// <summary>
            /// Hash and equality depend only on Url, so requests for the same Url with different
            /// targets, priorities or callbacks compare equal.
            /// </summary>
            public override int GetHashCode()
            {
                return Url.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is LoadingRequest other && Url == other.Url;
            }

            public override string ToString()
            {
                return $"Progressive image: {Url}";
            }
        }
    }
}
