/*
 * Exposes the signed-in member's premium status to the UI. State and RenewalDate are recomputed on
 * every read from the application's current member session, and PromotedProduct from its in-app
 * product list. Since nothing is cached, the constructor subscribes to the application's
 * PropertyChanged and re-raises notifications for the affected properties; Dispose removes that
 * handler. The page-URI methods and GetSubscriptions call into the application and API
 * asynchronously under the caller's cancellation token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Api;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Annotations;

namespace IxsaZo.ViewModels
{
    public class PremiumViewModel : INotifyPropertyChanged, IDisposable
    {
        public PremiumViewModel()
        {
            App.PropertyChanged += AppOnPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Active is checked before expired, so a member passing both checks reports ActivePremium.
        /// No session, or a member passing neither check, reports NeverBeenPremium.
        /// </summary>
        public PremiumState State
        {
            get
            {
                if (App.MemberSession == null)
                {
                    return PremiumState.NeverBeenPremium;
                }

                if (App.MemberSession.Member.PremiumIsActive())
                {
                    return PremiumState.ActivePremium;
                }

                if (App.MemberSession.Member.PremiumIsExpired())
                {
                    return PremiumState.ExpiredPremium;
                }

                return PremiumState.NeverBeenPremium;
            }
        }

        public string RenewalDate
        {
            get
            {
                if (App.MemberSession == null || App.MemberSession.Member == null) { return null; }

                var subscriptions = App.MemberSession.Member.Subscriptions;
                if (subscriptions == null) { return null; }

                // Among subscriptions whose status is exactly "active" and that include the
                // configured premium service key, the one with the latest expiry wins. A missing
                // expiry sorts as the default date, so it loses to any dated subscription.
                var subscription = subscriptions.Where(sub => sub.Status == "active"
                    && sub.Services.Any((service) => service.Key == Config.Instance.PremiumServiceKey))
                    .OrderByDescending(sub => sub.ExpiresOn.GetValueOrDefault()).FirstOrDefault();

                if (subscription == null || !subscription.ExpiresOn.HasValue) { return null; }

                // Uses the current UI culture's long date pattern, so the text follows the device
                // language rather than a fixed format.
                return subscription.ExpiresOn.Value.ToString(System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.LongDatePattern);
            }
        }

        public Product PromotedProduct
        {
            get
            {
                // Yields the first product flagged Popular, or null when the list is missing or
                // has no such product.
                return App.InAppProducts?.Find(p => p.Popular);
            }
        }

        [NotNull]
        protected IxsaZoApplication App
        {
            get { return IxsaZoApplication.Instance; }
        }

        public async Task<Uri> GetPremiumPurchasePageUri(Uri basePremiumUri, CancellationToken token)
        {
            return await App.AddSSOTokenToUri(basePremiumUri, token, true);
        }

        public async Task<Uri> GetSubscriptionInfoPageUri(Uri basePremiumSubscriptionUri, CancellationToken token)
        {
            return await App.AddSSOTokenToUri(basePremiumSubscriptionUri, token, true);
        }

        public async Task<List<Subscription>> GetSubscriptions(CancellationToken cancellationToken)
        {
            var member = App.MemberSession?.Member;
            if (member == null) return null;

            // The API call is wrapped in the default retry policy, and that in
            // BackgroundableOperation.Perform, which supplies the token the call receives. Null is
            // returned without any request when no member is signed in.
            var result = await BackgroundableOperation.Perform(
                async token => await DefaultRetryPolicy.ExecuteAsync(() => App.Api.GetSubscriptions(member.Id, member.ApiKey, token)),
                cancellationToken);
            return result;
        }

        public virtual void Dispose()
        {
            App.PropertyChanged -= AppOnPropertyChanged;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A new or cleared session changes both computed status values, so both are
                // re-announced.
                case nameof(IxsaZoApplication.Instance.MemberSession):
                    OnPropertyChanged(nameof(State));
                    OnPropertyChanged(nameof(RenewalDate));
                    break;
                case nameof(IxsaZoApplication.Instance.InAppProducts):
                    OnPropertyChanged(nameof(PromotedProduct));
                    break;
            }
        }

        public enum PremiumState { NeverBeenPremium, ActivePremium, ExpiredPremium }
    }
}
