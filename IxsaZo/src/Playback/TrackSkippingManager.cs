/*
 * Tracks how many skips the signed-in member has left and when that count renews. The ruleset
 * loads once the app's settings are ready, and again whenever the member session changes. With no
 * session, or after a failed load, the ruleset is null and skipping is off. Skip lowers the local
 * count at once and reports the event in the background. The server's reply then sets the expiry
 * and may lower the count further. Once the expiry has passed, the next skip starts again from
 * SkipLimit.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Playback
{
    /// <summary>
    /// The skip limit: a signed-in listener may skip SkipLimit tracks per SkipPeriod. Each allowed
    /// skip is reported to the server, whose count of remaining skips wins.
    /// </summary>
    public class TrackSkippingManager : INotifyPropertyChanged
    {
        private readonly IxsaZoApplication app;
        private readonly Logger logger = LogManager.GetLogger(nameof(TrackSkippingManager));
        private IxsaZoAPI.SkipRulesets ruleset;
        private int skipsRemaining;
        private DateTimeOffset? skipsExpireAt;

        public TrackSkippingManager(IxsaZoApplication app)
        {
            this.app = app;
            app.PropertyChanged += AppOnPropertyChanged;
            LoadRuleset();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSkippingEnabled => ruleset != null;

        /// <summary>
        /// A null expiry makes the comparison false, so with 0 skips left and no expiry no skip is
        /// allowed. For example, 0 left with an expiry an hour ago gives true.
        /// </summary>
        public bool CanSkip => IsSkippingEnabled && (skipsRemaining > 0 || skipsExpireAt <= DateTimeOffset.UtcNow);

        public string SkipPeriod => ruleset?.SkipPeriod;

        public uint SkipLimit => ruleset?.SkipLimit ?? 0;

        /// <summary>
        /// True when the skip is allowed; the player then skips.
        /// </summary>
        public bool Skip(IxsaZoAPI.SkipEvent skipEvent)
        {
            if (!CanSkip)
            {
                return false;
            }

            // Example: SkipLimit 6 with the period expired resets the count to 6, and this skip
            // leaves 5. The expiry is cleared until the server's reply brings a new one.
            if (skipsExpireAt <= DateTimeOffset.UtcNow)
            {
                skipsRemaining = (int)SkipLimit;
                skipsExpireAt = null;
            }
            SetSkipsRemaining(skipsRemaining - 1);
            // Skip doesn't wait for the report; the count was already lowered locally.
            SubmitSkipEvent(skipEvent);
            return true;
        }

        /// <summary>
        /// async void with every exception caught inside, so a failed report only logs. The local
        /// decrement stands and no expiry is set.
        /// </summary>
        private async void SubmitSkipEvent(IxsaZoAPI.SkipEvent skipEvent)
        {
            try
            {
                var info = await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => app.Api.SubmitSkipEvent(skipEvent, CancellationToken.None));
                // ExpiresAt is taken as UTC whatever its DateTimeKind.
                skipsExpireAt = new DateTimeOffset(DateTime.SpecifyKind(info.ExpiresAt, DateTimeKind.Utc));
                // Replies can come back after later skips were taken here; they never give those back.
                SetSkipsRemaining(Math.Min(skipsRemaining, info.SkipsRemaining));
            }
            catch (Exception e)
            {
                logger.ErrorException("Couldn't submit the skip event.", e);
            }
        }

        private async void LoadRuleset()
        {
            // Nothing loads until the app's settings are ready.
            await app.WaitForSettings();
            IxsaZoAPI.SkipRulesets loaded = null;
            if (app.MemberSession != null)
            {
                try
                {
                    loaded = await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetSkipRuleset(CancellationToken.None));
                }
                catch (Exception e)
                {
                    logger.ErrorException("Couldn't load the skip ruleset.", e);
                }
            }

            // A guest and a failed load both end here with a null ruleset, which disables
            // skipping.
            ruleset = loaded;
            // A fresh ruleset drops any old expiry. The count comes from the server's
            // SkipsRemaining, or 0 when there is no ruleset.
            skipsExpireAt = null;
            OnPropertyChanged(nameof(IsSkippingEnabled));
            SetSkipsRemaining(loaded?.SkipsRemaining ?? 0);
        }

        private void SetSkipsRemaining(int remaining)
        {
            // Negative counts clamp to zero, so a value of -1 is stored as 0. This method always
            // raises CanSkip, even when the value didn't change.
            skipsRemaining = Math.Max(0, remaining);
            OnPropertyChanged(nameof(CanSkip));
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IxsaZoApplication.MemberSession))
            {
                // Each session change starts another load. Loads can overlap, and whichever
                // finishes last sets the state.
                LoadRuleset();
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
