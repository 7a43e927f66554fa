/*
 * Declares an invisible activity that keeps no history, recents entry or saved state.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace IxsaZo.Android.Activities
{
    [Activity(Enabled = true, 
            Theme = "@android:style/Theme.NoDisplay" ,
            AllowTaskReparenting = true, 
            NoHistory = true, 
            ExcludeFromRecents = true, 
            AlwaysRetainTaskState = false, 
            StateNotNeeded = true,
            ClearTaskOnLaunch = true,
            FinishOnTaskLaunch = true)]
    public class DummyActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Finishes right after creation, so launching it shows nothing.
            Finish();
        }
    }
}
