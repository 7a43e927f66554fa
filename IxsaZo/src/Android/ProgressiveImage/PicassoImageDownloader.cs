/*
 * Downloads bitmaps with Picasso behind a LoadingQueueHandler. LoadImage wraps the context and
 * callbacks in a payload and hands it to the queue. When the queue raises OnReadyToLoad, the
 * constructor's handler fetches that payload on a thread-pool thread and calls OnSuccess or
 * OnError. It then tells the queue the payload is finished.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using IxsaZo.ImageNetworking;
using IxsaZo.Logging;
using Square.Picasso;
using Java.Lang;

namespace IxsaZo.Android.ProgressiveImage
{
    public class PicassoImageDownloader
    {
        private static readonly Lazy<PicassoImageDownloader> Lazy = new Lazy<PicassoImageDownloader>(() => new PicassoImageDownloader());

        public static PicassoImageDownloader Instance => Lazy.Value;

        private readonly Logger logger = LogManager.GetLogger("PicassoImageDownloader");
        private readonly LoadingQueueHandler<PicassoLoadingPayload> queueHandler = new LoadingQueueHandler<PicassoLoadingPayload>();

        public PicassoImageDownloader()
        {
            queueHandler.OnReadyToLoad += payload =>
            {
                Task.Run(() =>
                {
                    logger.Debug("Start loading " + payload.Url);

                    try
                    {
                        // Get blocks until the image is loaded, which is why this work runs inside
                        // Task.Run rather than on the caller's thread.
                        var bitmap = Picasso.With(payload.Context)
                            .Load(payload.Url)
                            .Get();

                        logger.Debug("Finish loading " + payload.Url);

                        // A null bitmap without an exception is also treated as an error.
                        if (bitmap != null)
                            payload.OnSuccess(bitmap);
                        else
                            payload.OnError();
                    }
                    catch (Throwable ex)
                    {
                        logger.Debug($"Catching error while loading image: {ex}");

                        payload.OnError();
                    }
                    finally
                    {
                        // Runs on every path, so the queue is told the payload is done even after
                        // a failure.
                        queueHandler.FinishLoading(payload);
                    }
                });
            };
        }

        public void LoadImage(Context context, string url, Action<Bitmap> onSuccess, Action onError)
        {
            queueHandler.StartLoading(new PicassoLoadingPayload
            {
                Url = url,
                Context = context,
                OnSuccess = onSuccess,
                OnError = onError
            });
        }

        private class PicassoLoadingPayload
        {
            public string Url { get; set; }
            public Context Context { get; set; }
            public Action<Bitmap> OnSuccess { get; set; }
            public Action OnError { get; set; }

            /// <summary>
            /// Equality and hash use only Url, so two payloads for the same Url compare equal even
            /// when their contexts or callbacks differ.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is PicassoLoadingPayload other && other.Url == Url;
            }

            public override int GetHashCode()
            {
                return Url.GetHashCode();
            }

            public override string ToString()
            {
                return $"Picasso image {Url}";
            }
        }
    }
}
