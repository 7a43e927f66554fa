/*
 * Maps navigation key strings to fixed integer resource values for drawer items: a view ID, a
 * label, an icon, and a color chosen by selection state. Detail and sub-settings screens are
 * mapped up to their parent main key, so a caller can first call GetCorrespondingMainNavKey and
 * then look up the drawer values for the result. Each lookup returns 0 for any key it does not
 * list, so callers need to treat 0 as meaning that the key has no drawer entry.
 */
using IxsaZo.Android;

namespace IxsaZo.Android.Support
{
  /// <summary>
  /// Returns out IDrawable ID / resource ID for an appropriate left drawer nav bar item.
  /// </summary>
  public static class NavResourceHelper
  {
        /// <summary>
        /// These strings are the values the switches below compare against with ordinal string
        /// equality, so renaming one changes which keys match across every lookup.
        /// </summary>
        public const string KeyChannels = "channels-navigator";
        public const string KeyChannelDetail = "channel-detail";
        public const string KeyRadioShows = "radio-shows";
        public const string KeyRadioShowEventDetail = "radio-show-event-detail";
        public const string KeyRadioShowDetail = "radio-show-detail";
        public const string KeyPlaylists = "playlists";
        public const string KeyMyAccount = "my-account";
        public const string KeyPlaylistsTag = "playlists-tag";
        public const string KeyPlaylistDetail = "playlist-detail";
        public const string KeyCuratorDetail = "curator-detail";
        public const string KeyPremium = "premium";
        public const string KeyPremiumPlans = "premium-plans";
        public const string KeySearch = "search";
        public const string KeySettings = "settings";
        public const string KeyPrivacySettings = "privacy-settings";
        public const string KeyTracks = "tracks";
        public const string KeyFollowedShows = "followed-shows";
        public const string KeyFollowedPlaylists = "followed-playlists";
        public const string KeyQualitySettings = "quality-settings";

    /// <summary>
    /// A list of the keys we may use for main menu navigations. Note that the realm app can register keys
    /// for navigation (personal music, etc), so this is not exhaustive for all apps.
    /// </summary>
    public static readonly string[] MainFragmentKeys = 
        {
            KeyChannels,
            KeyRadioShows,
            KeyPlaylists,
            KeyPremium,
            KeySearch,
            KeyMyAccount,
            KeyFollowedShows,
            KeyFollowedPlaylists,
            KeySettings,
            KeyTracks
        };

        /// <summary>
        /// Returns the Android resource ID or "0" if unknown.
        /// </summary>
        public static int GetId(string key)
        {
            // KeySearch and KeyMyAccount are in MainFragmentKeys but not in this switch, so they
            // get 0 here, as does any unknown or null key.
            switch (key)
            {
                case KeyChannels:
                    return 2131361966;
                case KeyRadioShows:
                    return 2131362663;
                case KeyPlaylists:
                    return 2131362513;
                case KeyPremium:
                    return 2131362523;

                case KeyTracks:
                    return 2131362276;
                case KeySettings:
                    return 2131362631;
                case KeyFollowedShows:
                    return 2131362196;
                case KeyFollowedPlaylists:
                    return 2131362193;
            }

            return 0;
        }

        /// <summary>
        /// Covers the same eight keys as GetId, so KeySearch, KeyMyAccount and any other key get 0.
        /// </summary>
        public static int GetLabel(string key)
        {
          switch (key)
          {
            case KeyChannels:
              return 2131886469;
            case KeyRadioShows:
              return 2131886479;
            case KeyPlaylists:
              return 2131886474;
            case KeyPremium:
              return 2131886475;

            case KeyTracks:
              return 2131886472;
            case KeySettings:
              return 2131886480;
            case KeyFollowedShows:
              return 2131886471;
            case KeyFollowedPlaylists:
              return 2131886470;
          }

          return 0;
        }

        /// <summary>
        /// Same eight keys as GetId and GetLabel, listed in a different order; every other key
        /// returns 0.
        /// </summary>
        public static int GetIcon(string key)
        {
          switch (key)
          {
            case KeyChannels:
              return 2131231271;
            case KeyRadioShows:
              return 2131231280;
            case KeyPlaylists:
              return 2131231277;
            case KeyTracks:
              return 2131231276;
            case KeyPremium:
              return 2131231278;
            case KeySettings:
              return 2131231279;
            case KeyFollowedShows:
              return 2131231273;
            case KeyFollowedPlaylists:
              return 2131231272;
          }

          return 0;
        }

        /// <summary>
        /// Example: KeyCuratorDetail gives KeyPlaylists and KeyQualitySettings gives KeySettings,
        /// while KeyChannels or an unlisted key such as "abc" is returned unchanged, and null falls
        /// to default and comes back as null.
        /// </summary>
        public static string GetCorrespondingMainNavKey(string key)
        {
          // Hierarchical view
          switch (key)
          {
            case KeyChannelDetail:
              return KeyChannels;

            case KeyPlaylistDetail:
            case KeyCuratorDetail:
              return KeyPlaylists;

            case KeyRadioShowDetail:
            case KeyRadioShowEventDetail:
              return KeyRadioShows;

            case KeyPremiumPlans:
              return KeyPremium;

            case KeyPrivacySettings:
            case KeyQualitySettings:
              return KeySettings;

            default:
              return key; // If we're a mainnav key, return ourselves else return back our input--it's not something we handle here.
          }
        }

        /// <summary>
        /// A selection flag picks one of two color resource values: true gives the first, false the
        /// second.
        /// </summary>
        public static int GetColor (bool selected)
        {
            return selected ? 2131100171 : 2131100170;
        }
    }
}
