/*
 * Forwards each reminder broadcast to ReminderService as queued work, passing the intent action
 * and the event ID.
 */
using Android.Content;
using IxsaZo.Android.Services;
using IxsaZo.Logging;

namespace IxsaZo.Android.BroadcastReceivers
{
    /// <summary>
    /// A BroadcastReceiver for event reminders.
    /// </summary>
    public class ReminderBroadcastReceiver : BroadcastReceiver
    {
        private readonly Logger logger = LogManager.GetLogger("ReminderBroadcastReceiver");

        public override void OnReceive(Context context, Intent intent)
        {
            // A missing event ID extra arrives as 0.
            ReminderService.EnqueueWork(context, intent.Action, intent.GetIntExtra("ReminderService.EventId", 0));
        }
    }
}
