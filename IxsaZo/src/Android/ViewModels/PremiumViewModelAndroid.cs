/*
 * Android premium-purchase view model that joins Google Play products from the in-app purchase
 * manager with the app's API product list. It turns them into ProductData entries with per-month
 * prices and savings percentages, and picks one to promote. It loads the member's active
 * subscription from the API into an ActiveSubscriptionInfo. It also builds localized duration and
 * trial strings and starts a Google Play purchase. The product list is rebuilt each time the
 * purchase manager reports a new AvailableSubscriptions value. Dispose cancels pending API calls
 * and detaches from the manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Android.Content;
using IxsaZo.Android.Billing;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Java.IO;
using Java.Lang;
using Com.Appsflyer;
using static IxsaZo.Api.IxsaZoAPI.Subscription;

namespace IxsaZo.Android.ViewModels
{
    public class PremiumViewModelAndroid : PremiumViewModel
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(PremiumViewModelAndroid));

        private Context context;
        /// <summary>
        /// Its token is passed to every awaited API call. Dispose cancels it so that in-flight
        /// refreshes end with OperationCanceledException.
        /// </summary>
        private CancellationTokenSource lifecycleCts = new CancellationTokenSource();
        private InAppPurchaseManager iapManager;
        private List<ProductData> availableSubscriptions;
        private ProductData promotedSubscription;
        private ActiveSubscriptionInfo activeSubscription;

        /// <summary>
        /// Subscribes before the first build so later product updates are not missed.
        /// RefreshActiveSubscription is async void, so the constructor returns before the active
        /// subscription has been loaded.
        /// </summary>
        public PremiumViewModelAndroid(Context context)
        {
            this.context = context;
            iapManager = InAppPurchaseManager.GetInstance(context);
            iapManager.PropertyChanged += IapManagerOnPropertyChanged;
            UpdateAvailableSubscriptions();
            RefreshActiveSubscription();
        }

        public List<ProductData> AvailableSubscriptions
        {
            get { return availableSubscriptions; }
            private set
            {
                // Ignores the assignment when it is the same reference, or when both lists hold
                // equal elements in the same order by ProductData's default equality. Going from a
                // list to null always passes and raises the notification.
                if (availableSubscriptions == value || (value != null && (availableSubscriptions?.SequenceEqual(value) ?? false))) return;
                availableSubscriptions = value;
                OnPropertyChanged();
            }
        }

        public ProductData PromotedSubscription
        {
            get { return promotedSubscription; }
            private set
            {
                if (promotedSubscription == value) return;
                promotedSubscription = value;
                OnPropertyChanged();
            }
        }

        public bool HaveAnyTrial => AvailableSubscriptions?.Any(s => s.HasTrial) ?? false;

        public ActiveSubscriptionInfo ActiveSubscription
        {
            get { return activeSubscription; }
            private set
            {
                if (activeSubscription == value) return;
                activeSubscription = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cancels pending refreshes and unsubscribes from the shared purchase manager, so a
        /// manager that outlives this view model stops calling back into it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            context = null;
            lifecycleCts?.Cancel();
            lifecycleCts?.Dispose();
            lifecycleCts = null;
            iapManager.PropertyChanged -= IapManagerOnPropertyChanged;
            iapManager = null;
            activeSubscription = null;
            promotedSubscription = null;
        }

        /// <summary>
        /// Refreshes the member session before fetching subscriptions. Cancellation is ignored, IO
        /// errors are logged, and any other exception is sent to analytics. In every case execution
        /// continues, so a failed fetch leaves memberSubscriptions null and clears
        /// ActiveSubscription.
        /// </summary>
        public async void RefreshActiveSubscription()
        {
            List<Subscription> memberSubscriptions = null;
            try
            {
                await App.RefreshMemberSessionAsync(lifecycleCts.Token);
                memberSubscriptions = await GetSubscriptions(lifecycleCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException e)
            {
                logger.ErrorException("Error while trying to refresh active subscription", e);
            }
            catch (System.Exception e)
            {
                AnalyticsEventTrackerManager.Current.TrackException(e, new Dictionary<string, string>
                {
                    {"Origin", "PremiumViewModelAndroid"},
                    {"Method", "RefreshActiveSubscription"}
                });
            }

            // Takes the first subscription with status "active". ActiveSubscriptionInfo's
            // constructor rejects any other status.
            var activeSub = memberSubscriptions?.Find(s => s.Status == "active");
            ActiveSubscription = activeSub != null ? new ActiveSubscriptionInfo(context, activeSub) : null;
        }

        public void SubscribeTo(ProductData subscription)
        {
            // Records the checkout events before the Play purchase flow starts. The `as` cast
            // yields null when the context is not an Activity.
            AppsFlyerLib.Instance.TrackEvent(context, "af_initiated_checkout", subscription.AppsFlyerData);
            FlurryHelper.GetPremiumEvent.LogEvent(FlurryHelper.GetPremiumPlan(subscription.TermUnit));
            iapManager?.BuyProduct(context as global::Android.App.Activity, subscription.GooglePlayProduct);
        }

        public string GetDisplayBillingTerm(ProductData product)
        {
            return GetDurationString(product, true);
        }

        public string GetDisplaySubscriptionDuration(ProductData product)
        {
            return GetDurationString(product, false);
        }

        public string GetFormattedTrialDuration(ProductData product)
        {
            if (product == null)
            {
                logger.Warn("Attempting to get trial duration on a null product");
                return null;
            }

            // Both conditions are required: the API must mark the product as a trial and Google
            // Play must report a trial length.
            if (!product.HasTrial || product.GooglePlayProduct.TrialPeriodDays == null)
            {
                return null;
            }

            // A one-day trial uses its own string. Longer trials pass the day count into the
            // formatted day-duration resource.
            if (product.GooglePlayProduct.TrialPeriodDays == 1)
            {
                return context.Resources.GetString(Resource.String.billing_term_trial_day);
            }

            return context.Resources.GetString(Resource.String.subscription_term_duration_day, product.GooglePlayProduct.TrialPeriodDays.Value);
        }

        /// <summary>
        /// For each term unit it picks two resources: a unit-only word used when the duration is 1,
        /// and a formatted "N units" string. forBillingTerm chooses the billing_term family;
        /// otherwise the subscription_term family is used. Unknown units give null.
        /// </summary>
        private string GetDurationString(ProductData product, bool forBillingTerm)
        {
            if (product == null)
            {
                logger.Warn("Attempting to get duration on a null product");
                return null;
            }

            var duration = product.ApiProduct.TermDuration;
            int unitResource, termBillingResource;
            switch (product.ApiProduct.TermUnit)
            {
                case "day":
                    unitResource = forBillingTerm
                        ? Resource.String.billing_term_day
                        : Resource.String.subscription_term_day;
                    termBillingResource = forBillingTerm
                        ? Resource.String.billing_term_duration_day
                        : Resource.String.subscription_term_duration_day;
                    break;

                case "week":
                    unitResource = forBillingTerm
                        ? Resource.String.billing_term_week
                        : Resource.String.subscription_term_week;
                    termBillingResource = forBillingTerm
                        ? Resource.String.billing_term_duration_week
                        : Resource.String.subscription_term_duration_week;
                    break;

                case "month":
                    unitResource = forBillingTerm
                        ? Resource.String.billing_term_month
                        : Resource.String.subscription_term_month;
                    termBillingResource = forBillingTerm
                        ? Resource.String.billing_term_duration_month
                        : Resource.String.subscription_term_duration_month;
                    break;

                case "year":
                    unitResource = forBillingTerm
                        ? Resource.String.billing_term_year
                        : Resource.String.subscription_term_year;
                    termBillingResource = forBillingTerm
                        ? Resource.String.billing_term_duration_year
                        : Resource.String.subscription_term_duration_year;
                    break;

                default:
                    logger.Warn("GetDurationString: unknown term unit \"{0}\" in Platform API data for product with SKU \"{1}\".",
                                product.ApiProduct.TermUnit, product.Sku);
                    return null;
            }

            // A single unit shows only the unit word, and any other count goes through the
            // formatted resource. For example, month with duration 3 uses the duration_month
            // resource with 3. Both results are lowercased.
            if (duration == 1)
            {
                return context.Resources.GetString(unitResource).ToLower();
            }

            return context.Resources.GetString(termBillingResource, duration).ToLower();
        }

        /// <summary>
        /// Rebuilds the product list from the purchase manager, sets each product's savings against
        /// the most expensive per-month plan, and then chooses the promoted subscription.
        /// </summary>
        private void UpdateAvailableSubscriptions()
        {
            if (iapManager.AvailableSubscriptions == null)
            {
                AvailableSubscriptions = null;
                PromotedSubscription = null;
                return;
            }

            AvailableSubscriptions = iapManager.AvailableSubscriptions.Select(ProductData.FromGooglePlayProduct).ToList();
            // With an empty list the method returns before savings and promotion are computed, so
            // PromotedSubscription keeps its previous value.
            if (AvailableSubscriptions.Count == 0)
            {
                logger.Debug("UpdateAvailableSubscriptions: No available Subscriptions from Google Play, aborting.");
                return;
            }

            // Max on nullable values skips nulls, so products with an unknown term unit do not
            // affect the reference price.
            double highestPriceMicros = AvailableSubscriptions.Max(s => s.EffectiveMonthlyPriceMicros).Value;
            AvailableSubscriptions.ForEach(sub =>
            {
                // The most expensive plan and products without a per-month price get no savings
                // value.
                if (sub.EffectiveMonthlyPriceMicros == null || sub.EffectiveMonthlyPriceMicros == highestPriceMicros)
                {
                    sub.SavingPercent = null;
                    return;
                }

                // Example: highest 10,000,000 micros a month and a yearly plan at 60,000,000
                // micros (5,000,000 a month) gives round(5,000,000 / 10,000,000 × 100) = 50.
                sub.SavingPercent = (int) System.Math.Round((highestPriceMicros - sub.EffectiveMonthlyPriceMicros.Value) / highestPriceMicros * 100);
            });

            // An explicitly promoted product takes precedence. The Find returns null when its SKU
            // is not among the Play products.
            if (PromotedProduct != null)
            {
                PromotedSubscription = AvailableSubscriptions.Find(s => PromotedProduct.Sku == s.Sku);
                return;
            }

            // Otherwise the app's one-year API product is promoted, matched by SKU. The result is
            // null when there is no such product or no matching Play product.
            var yearlyProduct = App.InAppProducts.Find(p => p.TermUnit == "year" && p.TermDuration == 1);
            PromotedSubscription = AvailableSubscriptions.Find(s => yearlyProduct != null && yearlyProduct.Sku == s.Sku);
        }

        private void IapManagerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only AvailableSubscriptions changes trigger a rebuild.
                case nameof(InAppPurchaseManager.AvailableSubscriptions):
                    UpdateAvailableSubscriptions();
                    break;
            }
        }

        /// <summary>
        /// Snapshot of a single active API subscription together with its current payment and
        /// Google Play details. All fields are set in the constructor, and the description strings
        /// are built there, so later changes to the API data or the Play purchases are not
        /// reflected.
        /// </summary>
        public class ActiveSubscriptionInfo
        {
            private readonly Context context;
            private readonly Subscription apiSubscription;
            private readonly Payment activePayment;
            private readonly TransactionDetails transactionDetails;
            private readonly IList<Billing.Core.Purchase> purchasedGooglePlaySubscriptions;
            private readonly Logger logger = LogManager.GetLogger($"{nameof(PremiumViewModelAndroid)}.{nameof(ActiveSubscriptionInfo)}");

            public ActiveSubscriptionInfo(Context context, Subscription apiSubscription)
            {
                if (apiSubscription == null)
                    throw new ArgumentNullException(nameof(apiSubscription));
                if (apiSubscription.Status != "active")
                    throw new ArgumentException($"Status should be active but was {apiSubscription.Status}", nameof(apiSubscription));

                this.context = context;
                var iap = InAppPurchaseManager.GetInstance(context);

                this.apiSubscription = apiSubscription;
                // Payment and transaction details are looked up only for mobile-only plans. For
                // other plans they stay null, so the Google Play and this-app checks are false and
                // the origin network name is null.
                if (apiSubscription.Plan.MobileOnly)
                {
                    // Picks the first completed, typed payment whose expiry is at most one day in
                    // the past. For example, a payment that expired 12 hours ago still counts,
                    // while one that expired 2 days ago does not.
                    activePayment = apiSubscription.Payments?.Where(p => p.Status == Payment.PaymentStatus.Completed && p.ExpiresOn != null && p.ExpiresOn.Value + TimeSpan.FromDays(1) >= DateTimeOffset.Now && p.Type != null).FirstOrDefault();
                    transactionDetails = TryParseJson<TransactionDetails>(activePayment?.TransactionDetail);
                    // Local Play purchases are read only for Google Play payments, and only at
                    // construction time.
                    if (IsGooglePlaySubscription)
                    {
                        purchasedGooglePlaySubscriptions = iap.PurchasedSubscriptions;
                    }
                }

                BuildSubscriptionDescription();
            }

            public bool IsMobileSubscription => apiSubscription.Plan.MobileOnly;
            /// <summary>
            /// Compares the payment type key case-insensitively. A missing payment makes the
            /// comparison false.
            /// </summary>
            public bool IsGooglePlaySubscription => activePayment?.Type.Key.ToLowerInvariant() == "google-play";
            public bool WasPurchasedFromThisApp => transactionDetails?.PackageName == "com.ixsazo.cr";
            public bool WasPurchasedWithThisGoogleAccountFromThisApp => purchasedGooglePlaySubscriptions?.Count > 0;
            /// <summary>
            /// Mobile plans report auto-renew when any locally purchased Play subscription
            /// auto-renews, and false when none was read. Other plans use the API's AutoRenew flag.
            /// </summary>
            public bool IsAutoRenewing => IsMobileSubscription ? purchasedGooglePlaySubscriptions?.Any(s => s.AutoRenewing) ?? false : apiSubscription.AutoRenew;

            /// <summary>
            /// Maps the purchasing app's package name to a display name. The result is null when
            /// there are no transaction details or the package is not in NetworkNames.
            /// </summary>
            public string SubscriptionOriginNetworkName =>
                transactionDetails?.PackageName != null && NetworkNames.TryGetValue(transactionDetails.PackageName, out var networkName) ? networkName : null;

            public string SubscriptionDescription { get; private set; }
            public string HighlightedSubscriptionDescription { get; private set; }

            /// <summary>
            /// Trials show the free-trial highlight inside the trial sentence. Otherwise the term
            /// string is used both in the sentence and as the highlight, or the term-less sentence
            /// with an empty highlight is used when the unit is unknown.
            /// </summary>
            private void BuildSubscriptionDescription()
            {
                if (apiSubscription.Trial)
                {
                    HighlightedSubscriptionDescription = context.Resources.GetString(Resource.String.highlight_free_trial);
                    SubscriptionDescription = context.Resources.GetString(Resource.String.subscription_information_trial, HighlightedSubscriptionDescription);
                }
                else
                {
                    var duration = GetDurationString();
                    if (string.IsNullOrWhiteSpace(duration))
                    {
                        SubscriptionDescription = context.Resources.GetString(Resource.String.subscription_information_notrial_withouth_term);
                    }
                    else
                    {
                        SubscriptionDescription = context.Resources.GetString(Resource.String.subscription_information_notrial, duration);
                    }

                    HighlightedSubscriptionDescription = duration ?? string.Empty;
                }
            }

            /// <summary>
            /// Unlike the view model's version, this always uses the billing_term resources,
            /// switches on the typed unit, does not lowercase, and treats a missing TermDuration as
            /// 1.
            /// </summary>
            private string GetDurationString()
            {
                var duration = apiSubscription.TermDuration ?? 1;
                int unitResource, termBillingResource;
                switch (apiSubscription.TermUnit)
                {
                    case UnitSubscriptionDuration.Day:
                        unitResource = Resource.String.billing_term_day;
                        termBillingResource = Resource.String.billing_term_duration_day;
                        break;

                    case UnitSubscriptionDuration.Week:
                        unitResource = Resource.String.billing_term_week;
                        termBillingResource = Resource.String.billing_term_duration_week;
                        break;

                    case UnitSubscriptionDuration.Month:
                        unitResource = Resource.String.billing_term_month;
                        termBillingResource = Resource.String.billing_term_duration_month;
                        break;

                    case UnitSubscriptionDuration.Year:
                        unitResource = Resource.String.billing_term_year;
                        termBillingResource = Resource.String.billing_term_duration_year;
                        break;

                    default:
                        logger.Warn("GetDurationString: unknown term unit \"{0}\" in Platform API data for subscription with id \"{1}\".",
                                    apiSubscription.RawTermUnit, apiSubscription.Id);
                        return null;
                }

                if (duration == 1)
                {
                    return context.Resources.GetString(unitResource);
                }

                return context.Resources.GetString(termBillingResource, duration);
            }

            /// <summary>
            /// Returns null when deserialization throws SerializationException. Any other exception
            /// propagates to the constructor.
            /// </summary>
            private T TryParseJson<T>(string jsonString) where T : class
            {
                var result = default(T);
                try
                {
                    result = Serialization.FromJson<T>(jsonString);
                }
                catch (SerializationException e)
                {
                    logger.ErrorException($"Exception while parsing: {jsonString}", e);
                }

                return result;
            }

            private static readonly Dictionary<string, string> NetworkNames = new Dictionary<string, string>
            {
                {"com.ixsazo.cr", "network-a.example"},
                {"com.ixsazo.di", "network-b.example"},
                {"com.ixsazo.jr", "network-c.example"},
                {"com.ixsazo.rr", "network-d.example"},
                {"com.ixsazo.sky", "RadioTunes"},
            };
        }

        /// <summary>
        /// Pairs an API product with the Google Play product that has the same SKU. It can only be
        /// created through FromGooglePlayProduct.
        /// </summary>
        public class ProductData
        {
            private long? effectiveMonthlyPriceMicros;
            /// <summary>
            /// Google Play prices are in micros, so for example 4,990,000 micros divided by this
            /// gives 4.99.
            /// </summary>
            private const float MicrosToMoney = 1e6f;

            private static readonly Logger Logger = LogManager.GetLogger($"{nameof(PremiumViewModelAndroid)}.{nameof(ProductData)}");

            private ProductData(Api.IxsaZoAPI.Product apiProduct, Billing.Core.Product googlePlayProduct)
            {
                ApiProduct = apiProduct;
                GooglePlayProduct = googlePlayProduct;
                Logger.Debug("GooglePlayProduct raw: {0}", googlePlayProduct.RawProduct);
            }

            /// <summary>
            /// A new dictionary is built on each access, with the price converted from micros to
            /// currency units.
            /// </summary>
            public Dictionary<string, Java.Lang.Object> AppsFlyerData => new Dictionary<string, Java.Lang.Object>
            {
                ["af_content_id"] = ApiProduct.Sku,
                ["af_content_type"] = GooglePlayProduct.Type,
                ["af_price"] = GooglePlayProduct.PriceMicros / MicrosToMoney,
                ["af_currency"] = GooglePlayProduct.CurrencyCode,
                ["af_quantity"] = 1,
            };

            public Billing.Core.Product GooglePlayProduct { get; }
            public Api.IxsaZoAPI.Product ApiProduct { get; }

            /// <summary>
            /// Removes the "({0})" placeholder from the label, so "Yearly ({0})" becomes "Yearly".
            /// </summary>
            public string Name => ApiProduct.Label.Replace("({0})", string.Empty).Trim();
            public string Sku => ApiProduct.Sku;

            /// <summary>
            /// Converts the Play price to a 30-day month: day ×30, week ×30/7, year ÷12. For
            /// example, 1,000,000 micros a week gives about 4,285,714. A non-null result is cached;
            /// a null result is recomputed and logged again on each read.
            /// </summary>
            public long? EffectiveMonthlyPriceMicros
            {
                get
                {
                    if (effectiveMonthlyPriceMicros != null)
                    {
                        return effectiveMonthlyPriceMicros;
                    }

                    switch (ApiProduct.TermUnit)
                    {
                        case "day":
                            effectiveMonthlyPriceMicros = GooglePlayProduct.PriceMicros * 30;
                            break;

                        case "week":
                            effectiveMonthlyPriceMicros = (long)(GooglePlayProduct.PriceMicros * (30f / 7)); // 30/7
                            break;

                        case "month":
                            effectiveMonthlyPriceMicros = GooglePlayProduct.PriceMicros;
                            break;

                        case "year":
                            effectiveMonthlyPriceMicros = (long)(GooglePlayProduct.PriceMicros / 12f);
                            break;

                        default:
                            Logger.Error("EffectiveMonthlyPriceMicros: API Product has unknown term unit '{0}'. Won't be able to calculate savings.", ApiProduct.TermUnit);
                            effectiveMonthlyPriceMicros = null;
                            break;
                    }

                    return effectiveMonthlyPriceMicros;
                }
            }

            /// <summary>
            /// Set by the view model's UpdateAvailableSubscriptions, and null for products that
            /// show no saving.
            /// </summary>
            public int? SavingPercent { get; set; }

            public string FormattedPrice => GooglePlayProduct.Price;
            public int? TrialDurationDays => GooglePlayProduct.TrialPeriodDays;

            public string TermUnit => ApiProduct.TermUnit;
            public bool HasTrial => ApiProduct.Trial;

            /// <summary>
            /// Looks up the API product whose SKU equals the Play ProductId. It returns null, with
            /// a warning, when the app has no product list or no matching SKU.
            /// </summary>
            public static ProductData FromGooglePlayProduct(Billing.Core.Product googlePlayProduct)
            {
                if (googlePlayProduct == null)
                    throw new ArgumentNullException(nameof(googlePlayProduct));
                var apiProduct = IxsaZoApplication.Instance.InAppProducts?.Find(p => p.Sku == googlePlayProduct.ProductId);
                if (apiProduct == null)
                {
                    Logger.Warn("FromGooglePlayProduct: no matching product found for SKU \"{0}\"", googlePlayProduct.ProductId);
                    return null;
                }

                return new ProductData(apiProduct, googlePlayProduct);
            }
        }
    }
}
