/*
 * Maps a sign-in method to a platform value: Google Plus and Facebook map to their own platforms,
 * and every other method falls back to Email.
 */
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Android.Support
{
    public class AndroidFlurryHelper : FlurryHelper
	{
		private static readonly Logger logger = LogManager.GetLogger("AndroidFlurryHelper");

		public static Platforms GetAuthPlatform(AuthMethod method)
		{
			switch (method)
			{
				case AuthMethod.GooglePlus:
					return Platforms.GooglePlus;
				case AuthMethod.Facebook:
					return Platforms.Facebook;
			}
			return Platforms.Email;
		}

    }
}
