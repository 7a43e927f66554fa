using System;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// Base of the sign-up screens' view models: the terms and the privacy policy that signing up
    /// accepts.
    /// </summary>
    public class TosAndPrivacyViewModel
    {
        public TosAndPrivacyViewModel(IxsaZoApplication app)
        {
        }

        public Uri TermsOfServiceUri => Config.Instance.TermsOfServiceUri;

        public Uri PrivacyPolicyUri => Config.Instance.PrivacyPolicyUri;
    }
}
