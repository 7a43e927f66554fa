/*
 * Data contracts for the member and related requests: profile, subscriptions and first-time
 * feature flags; data-sharing consents; a social sign-in request and its outcome; and ordered
 * favorite channels. Optional fields are nullable or omitted, so an absent answer stays distinct
 * from false or empty. The outcome's boolean helpers classify its enum value, letting callers
 * choose between signing in, linking an account and onboarding.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public partial class Member {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "api_key")] public string ApiKey { get; set; }
            [DataMember(Name = "email")] public string Email { get; set; }
            [DataMember(Name = "first_name")] public string FirstName { get; set; }
            [DataMember(Name = "last_name")] public string LastName { get; set; }
            [DataMember(Name = "created_at")] public DateTimeOffset? SignupDate { get; set; }
            [DataMember(Name = "subscriptions")] public List<Subscription> Subscriptions { get; set; }
            /// <summary>
            /// Objects created in code start with all flags false instead of a null FeatureEvents.
            /// </summary>
            [DataMember(Name = "feature_events")] public MemberFeatureEvents FeatureEvents { get; set; } = new MemberFeatureEvents();
        }

        /// <summary>
        /// First-time things the member has done, so that hints are shown once.
        /// </summary>
        [DataContract]
        public class MemberFeatureEvents {
            [DataMember(Name = "first_time_skip")] public bool HasSkippedATrack { get; set; }
            [DataMember(Name = "first_time_live_show_skip")] public bool HasSkippedAShow { get; set; }
            [DataMember(Name = "first_time_votedown")] public bool HasDislikedATrack { get; set; }
        }

        [DataContract]
        public class DataPreferences {
            /// <summary>
            /// Null means no answer was given, which HasConsented relies on; false is a recorded
            /// refusal.
            /// </summary>
            [DataMember(Name = "personalize_ads")] public bool? PersonalizeAds { get; set; }
            [DataMember(Name = "newsletters")] public bool? Newsletters { get; set; }
            [DataMember(Name = "marketing_and_promotions")] public bool? MarketingAndPromotions { get; set; }

            /// <summary>
            /// The member has answered the question about personalised ads.
            /// </summary>
            [IgnoreDataMember] public bool HasConsented => PersonalizeAds.HasValue;
        }

        /// <summary>
        /// A sign-in through another provider (Google, Facebook ...), posted to social_identities;
        /// with a password it links the identity to the account of that e-mail.
        /// </summary>
        [DataContract]
        public class SocialIdentity {
            [DataMember(Name = "identity_provider")] public string IdentityProvider { get; set; }
            [DataMember(Name = "user_token")] public string UserToken { get; set; }
            [DataMember(Name = "display_name")] public string DisplayName { get; set; }
            /// <summary>
            /// EmitDefaultValue = false leaves these keys out of the JSON when null, so a plain
            /// sign-in sends no email or password.
            /// </summary>
            [DataMember(Name = "email", EmitDefaultValue = false)] public string Email { get; set; }
            [DataMember(Name = "password", EmitDefaultValue = false)] public string Password { get; set; }
        }

        public class SocialIdentityAuthenticationResult {
            public enum AuthenticationResult {
                UnlinkedMemeberFound,
                FailedAuthentication,
                ProfileCreated,
                SuccessfulAuthentication
            }

            public AuthenticationResult Result { get; set; }
            public MemberSession MemberSession { get; set; }

            /// <summary>
            /// ProfileCreated counts both as authenticated and as a new user; UnlinkedMemeberFound
            /// and FailedAuthentication count as neither.
            /// </summary>
            public bool IsAuthenticated => Result == AuthenticationResult.ProfileCreated || Result == AuthenticationResult.SuccessfulAuthentication;
            /// <summary>
            /// True only for UnlinkedMemeberFound, the case in which a SocialIdentity sent with a
            /// password links the identity.
            /// </summary>
            public bool RequiresAccountLink => Result == AuthenticationResult.UnlinkedMemeberFound;
            public bool IsNewUser => Result == AuthenticationResult.ProfileCreated;
        }

        [DataContract]
        public class Favorite {
            [DataMember(Name = "channel_id")] public long ChannelId { get; set; }
            /// <summary>
            /// The channel's place in the member's ordering; FavoritesRequest wraps a list of these
            /// under the "favorites" key.
            /// </summary>
            [DataMember(Name = "position")] public int Position { get; set; }
        }

        [DataContract]
        public class FavoritesRequest {
            [DataMember(Name = "favorites")] public List<Favorite> Favorites { get; set; }
        }
    }
}
