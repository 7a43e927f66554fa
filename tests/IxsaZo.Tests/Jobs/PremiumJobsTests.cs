/*
 * Checks the paid side for a newly signed-up free member: quality settings per network, the
 * premium screen's plans and signed-in web link, a refused purchase receipt, and data preferences.
 * Changes go to the service, and the asserts read them back through the API, polling where a view
 * model saves in the background.
 */
using System;
using Android.OS;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Api;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Xunit;

namespace IxsaZo.Tests.Jobs
{
    [Collection(ServiceCollection.Name)]
    public class PremiumJobsTests
    {
        private readonly ServiceFixture service;

        public PremiumJobsTests(ServiceFixture service)
        {
            this.service = service;
        }

        private IxsaZoApplication App => service.App;

        [Fact]
        public async Task QualityIsChosenPerNetworkWithinWhatTheMembersPlanOffers()
        {
            var member = (await service.SignInNewMember()).Member;
            var qualities = App.QualitySettingsManager;
            // Four qualities exist in all, of which two are open to this member on cellular; the
            // wait covers both lists loading.
            await ServiceFixture.Eventually(() => qualities.EveryAvailableQualitySetting.Count == 4
                                                  && qualities.UserAvailableCellularQualitySettings?.Count == 2);
            // No premium-only quality is offered on Wi-Fi to this member, and cellular starts at
            // "low".
            Assert.DoesNotContain(qualities.UserAvailableWifiQualitySettings, q => q.PremiumOnly);
            Assert.Equal("low", qualities.SelectedCellularQuality.Key);

            var medium = qualities.EveryAvailableQualitySetting.Find(q => q.Key == "medium");
            // Choosing medium for cellular succeeds and is stored on the account as the cellular
            // preference.
            Assert.True(await qualities.SetMobileQuality(true, medium, CancellationToken.None));
            var kept = await App.Api.GetUsersQualityPreferences(member.Id, App.MemberSession.Key, CancellationToken.None);
            Assert.Equal(medium.Id, kept.Single(p => p.ConnectionClassString == "cellular").QualityId);

            var premiumOnly = qualities.EveryAvailableQualitySetting.Find(q => q.PremiumOnly);
            // A premium-only quality is refused for this member and returns false.
            Assert.False(await qualities.SetMobileQuality(false, premiumOnly, CancellationToken.None));

            // Mobile data switched off stays on this device and never reaches the account.
            Assert.True(await qualities.SetMobileQuality(true, QualitySettingsManager.DisabledCellularQuality, CancellationToken.None));
            Assert.Same(QualitySettingsManager.DisabledCellularQuality, qualities.SelectedCellularQuality);
            kept = await App.Api.GetUsersQualityPreferences(member.Id, App.MemberSession.Key, CancellationToken.None);
            Assert.Equal(medium.Id, kept.Single(p => p.ConnectionClassString == "cellular").QualityId);

            // The settings label it.
            var crashes = Looper.MainLooper.UncaughtExceptions.Count;
            service.Host.Launch("https://www.station.example/account");
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(300));
            var main = service.Host.Top<IxsaZo.Android.Activities.MainActivity>();
            // The account screen shows the local disabled choice, not the account's medium.
            Assert.Equal("Disabled", main.ActiveFragment.View.FindViewById<global::Android.Widget.TextView>(Resource.Id.cell_quality_text_view).Text);
            Looper.MainLooper.Invoke(main.FinishAffinity);
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
        }

        [Fact]
        public async Task ThePremiumScreenOffersThePlansProductsAndOpensTheWebsiteSignedIn()
        {
            await service.SignInNewMember();
            var premium = new PremiumViewModel();

            // A new member has never been premium, the in-app plan is "premium", a mobile trial is
            // open to the member, and the promoted product is marked popular.
            Assert.Equal(PremiumViewModel.PremiumState.NeverBeenPremium, premium.State);
            Assert.Equal("premium", App.InAppPlan.Key);
            Assert.True(App.MobileTrialEligible);
            Assert.True(premium.PromotedProduct.Popular);
            Assert.Contains(App.ExistingInAppProducts, p => p.Sku == "premium_monthly_2019");

            // The purchase page keeps the configured path and adds a sign-in token as a query
            // parameter.
            var page = await premium.GetPremiumPurchasePageUri(Config.Instance.PremiumUri, CancellationToken.None);
            Assert.Equal(Config.Instance.PremiumUri.AbsolutePath, page.AbsolutePath);
            // Substring(10) drops the ten characters of "sso_token=" and leaves only the value.
            var token = page.Query.TrimStart('?').Split('&').Single(p => p.StartsWith("sso_token=")).Substring(10);
            Assert.NotEmpty(token);
            // A member without premium has no subscriptions.
            Assert.Empty(await premium.GetSubscriptions(CancellationToken.None));
        }

        [Fact]
        public async Task APurchaseThatNoStoreIssuedIsRefusedAndTheMemberStaysWithoutPremium()
        {
            var member = (await service.SignInNewMember()).Member;
            var product = App.InAppProducts.First();

            // The service rejects a receipt that no store issued, which the client raises as
            // InvalidIapReceiptException, so no subscription is made.
            await Assert.ThrowsAsync<IxsaZoAPI.InvalidIapReceiptException>(() => App.Api.PurchaseSubscription(
                member, Config.Instance.ProductTypeKey, App.InAppPlan.Key, "receipt-no-store-issued", product.Sku, CancellationToken.None));

            // On the main thread, as the premium screen refreshes it.
            await Looper.MainLooper.Invoke(() => App.RefreshMemberSessionAsync(CancellationToken.None));
            Assert.False(App.MemberSession.Member.PremiumIsActive());
        }

        [Fact]
        public async Task DataPreferencesAreLoadedForTheMemberAndKeptWhenChanged()
        {
            await service.SignInNewMember();
            var privacy = new PrivacySettingsViewModel();
            await ServiceFixture.Eventually(() => !privacy.Loading);
            // The loaded value is flipped, so the change shows up whether it started true or
            // false.
            var personalize = !privacy.PersonalizeAds;

            privacy.PersonalizeAds = personalize;
            privacy.Newsletters = false;
            // Setters save in the background, so the service is polled until it holds the new
            // value.
            await ServiceFixture.Eventually(() =>
                App.Api.GetDataPreferences(CancellationToken.None).Result.PersonalizeAds == personalize);

            // The app's own copy is refreshed from the service, so the checks at the end read the
            // stored values, newsletters off included.
            await App.RefreshDataPreferencesAsync(CancellationToken.None);
            Assert.Equal(personalize, App.DataPreferences.PersonalizeAds);
            Assert.False(App.DataPreferences.Newsletters);
        }
    }
}
