using Android.Runtime;

namespace Com.Mopub.Common.Privacy
{
    public partial class PersonalInfoManager
    {
    }
}
