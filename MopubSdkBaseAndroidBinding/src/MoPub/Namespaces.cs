// Namespaces of the ad SDK binding that the app imports (PlayerFragment) but from which it uses no type.
// A namespace with no type is not written to the assembly, so each holds one internal placeholder.
namespace MoPub.MobileAds.Factories {
	internal static class __NamespacePlaceholder {
	}
}

namespace MoPub.MobileAds.Nonstandard {
	internal static class __NamespacePlaceholder {
	}
}

namespace MoPub.Common.Enums {
	internal static class __NamespacePlaceholder {
	}
}

namespace MoPub.RxJava {
	internal static class __NamespacePlaceholder {
	}
}
