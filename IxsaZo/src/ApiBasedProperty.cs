/*
 * Keeps a value current by calling a supplied async retriever, which does the fetch and returns
 * how long to wait before the next one. StartUpdating runs a polling loop tied to a
 * CancellationTokenSource, StopUpdating cancels it, and WaitForStop polls until the loop's finally
 * clears it. Refresh and RefreshOnce run one retrieval, stopping and restarting an active loop
 * around it. The shared loading flag keeps these paths from calling the retriever together, and
 * nextRunAt carries the schedule between them. Failures are backed off through
 * ExponentialRetryDelay and logged.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo
{
    public class ApiBasedProperty : INotifyPropertyChanged
    {
        [NotNull]
        private readonly Func<CancellationToken, Task<TimeSpan>> retrieverFunc;

        /// <summary>
        /// Non-null only while a StartUpdating loop runs, so it marks the loop as active and lets
        /// other methods cancel it.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// True while the retriever is running on any path; the loop and RefreshOnce poll it and
        /// Refresh skips work while it is set.
        /// </summary>
        private bool loading;
        private bool wasUpdating;
        private bool ready;
        private readonly Logger logger = LogManager.GetLogger("ApiBasedProperty");
        private readonly ExponentialRetryDelay exponentialRetryDelay = new ExponentialRetryDelay(1.5, 12);
        /// <summary>
        /// Earliest time the loop may retrieve again; MinValue means no wait.
        /// </summary>
        private DateTimeOffset nextRunAt = DateTimeOffset.MinValue;

        public ApiBasedProperty([NotNull] string propertyName, [NotNull] Func<CancellationToken, Task<TimeSpan>> retrieverFunc)
        {
            PropertyName = propertyName;
            this.retrieverFunc = retrieverFunc;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Becomes true after the first successful retrieval and raises PropertyChanged only when
        /// the value actually changes.
        /// </summary>
        public bool Ready
        {
            get { return ready; }
            set
            {
                if (value == ready)
                {
                    return;
                }
                ready = value;
                OnPropertyChanged();
            }
        }

        public string PropertyName { get; }

        public async void StartUpdating()
        {
            // A loop is already running, so a second one is not started.
            if (cts != null)
            {
                wasUpdating = true;
                return;
            }

            try
            {
                cts = new CancellationTokenSource();
                // The source is disposed when the loop ends, and the finally below nulls the field
                // so WaitForStop and later StartUpdating calls see the loop as stopped.
                using (cts)
                {
                    do
                    {
                        try
                        {
                            var now = DateTimeOffset.UtcNow;
                            // Honours a schedule set by an earlier run, e.g. a retriever that
                            // returned 30 seconds at 12:00:00 makes a loop started at 12:00:10
                            // wait 20 seconds first.
                            if (now < nextRunAt)
                            {
                                await Task.Delay(nextRunAt - now, cts.Token);
                            }

                            // Backoff wait, raised by Retry after each failure and restored by
                            // Reset after a success.
                            await Task.Delay(exponentialRetryDelay.Delay, cts.Token);

                            // Wait for an existing update to finish
                            bool wasWaiting = false;
                            while (loading)
                            {
                                await Task.Delay(100, cts.Token);
                                wasWaiting = true;
                            }

                            if (wasWaiting)
                            {
                                // Another path just retrieved; continue jumps to the loop
                                // condition so the next pass rechecks nextRunAt instead of
                                // fetching again at once.
                                continue;
                            }

                            logger.Debug("Updating property '{0}'", PropertyName);
                            loading = true;
                            TimeSpan nextDelay;
                            try
                            {
                                nextDelay = await retrieverFunc(cts.Token);
                            }
                            finally
                            {
                                // Cleared in finally so a failing retriever cannot leave the other
                                // paths waiting forever.
                                loading = false;
                            }

                            Ready = true;
                            exponentialRetryDelay.Reset();

                            // A one-time result ends the loop; the finally then clears cts.
                            if (nextDelay == TimeSpan.Zero || nextDelay == TimeSpan.MaxValue) // One time only
                            {
                                logger.Debug("Property '{0}' is one time only", PropertyName);
                                break;
                            }

                            nextRunAt = DateTimeOffset.UtcNow + nextDelay;
                            logger.Debug("Property '{0}' will refresh in {1}", PropertyName, nextDelay);

                            await Task.Delay(nextDelay, cts.Token);
                        }
                        catch (OperationCanceledException) when (cts.IsCancellationRequested)
                        {
                            break;
                        }
                        catch (ArgumentNullException)
                        {
                            throw;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            throw;
                        }
                        catch (Exception e)
                        {
                            exponentialRetryDelay.Retry();

                            // Reports to analytics only once the backoff has reached its maximum,
                            // and skips network and I/O errors.
                            if (exponentialRetryDelay.DelayAtMaximum && !(e is WebException) && !(e is HttpRequestException) && !(e is System.IO.IOException))
                            {
                                AnalyticsEventTrackerManager.Current.TrackException(e, new System.Collections.Generic.Dictionary<string, string>
                                {
                                    { "PropertyName", PropertyName },
                                    { "Retries", exponentialRetryDelay.Retries.ToString() }
                                });
                            }

                            // The loop then continues; the next pass waits the increased backoff
                            // delay.
                            logger.ErrorException($"Couldn't update '{PropertyName}', retry {exponentialRetryDelay.Retries}, next retry in {exponentialRetryDelay.Delay.TotalSeconds} seconds", e);
                        }
                    } while (!cts.IsCancellationRequested);
                }
            }
            finally
            {
                cts = null;
            }
        }

        public void StopUpdating()
        {
            // Nothing to cancel when no loop runs or it is already stopping.
            if (cts == null || cts.IsCancellationRequested)
            {
                return;
            }

            cts.Cancel();
        }

        public async void Refresh()
        {
            // A retrieval is already in progress, so this request is dropped.
            if (loading)
            {
                return;
            }

            // Without a running loop the value is fetched once without a cancellation token and no
            // loop is started; errors are only logged.
            if (cts == null)
            {
                logger.Debug("Updating property '{0}' once", PropertyName);

                try
                {
                    loading = true;

                    var nextDelay = await retrieverFunc(CancellationToken.None);
                    // Records the schedule so a later StartUpdating waits out the returned delay.
                    if (nextDelay != TimeSpan.Zero && nextDelay != TimeSpan.MaxValue)
                    {
                        nextRunAt = DateTimeOffset.UtcNow + nextDelay;
                    }
                    Ready = true;
                    exponentialRetryDelay.Reset();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    logger.ErrorException($"Couldn't update '{PropertyName}'.", e);
                }
                finally
                {
                    loading = false;
                }
            }
            else
            {
                StopUpdating();

                // With a loop running it is restarted: after it stops, the backoff and schedule
                // are cleared so the new loop retrieves after only the reset backoff delay.
                await WaitForStop();

                exponentialRetryDelay.Reset();
                nextRunAt = DateTimeOffset.MinValue;

                StartUpdating();
            }
        }

        public async Task RefreshOnce(CancellationToken token)
        {
            while (loading)
            {
                await Task.Delay(100, token);
            }

            // Remembers whether a loop was running so it can be resumed afterwards.
            wasUpdating = cts != null;
            StopUpdating();
            // Stopping first ensures the loop and this call never run the retriever together.
            await WaitForStop();

            exponentialRetryDelay.Reset();

            logger.Debug("Updating property '{0}' once", PropertyName);

            try
            {
                loading = true;

                // Unlike Refresh, exceptions here propagate to the caller.
                var nextDelay = await retrieverFunc(token);
                if (nextDelay != TimeSpan.Zero && nextDelay != TimeSpan.MaxValue)
                {
                    // Sets the schedule before the loop restarts in finally, so the resumed loop
                    // waits the returned delay rather than retrieving again immediately.
                    nextRunAt = DateTimeOffset.UtcNow + nextDelay;
                }
                Ready = true;
            }
            finally
            {
                if (wasUpdating)
                {
                    StartUpdating();
                }

                loading = false;
            }
        }

        public void ResetRetries()
        {
            exponentialRetryDelay.Reset();
        }

        public async Task WaitForStop()
        {
            // Polls every 100 ms until StartUpdating's finally sets cts back to null.
            while (cts != null)
            {
                await Task.Delay(100);
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
