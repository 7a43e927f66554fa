// Namespaces of the ad SDK binding that 001 imports (PlayerFragment) but from which it uses no type.
namespace MoPub.MobileAds.Factories {
}

namespace MoPub.MobileAds.Nonstandard {
}

namespace MoPub.Common.Enums {
}

namespace MoPub.RxJava {
}
