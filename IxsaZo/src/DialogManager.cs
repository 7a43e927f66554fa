/*
 * Coordinates dialogs app-wide through one IDialogLauncher so that only one is open at a time. A
 * request launches at once when the launcher is ready and nothing is open or queued; otherwise it
 * is pushed onto a deduplicated stack, or, if the launcher is not ready and nothing is pending,
 * held in a slot that is launched first when the launcher raises BecameReady. The launcher's
 * DialogClosed event clears the open dialog, forwards typed results to subscribers and launches
 * the next queued one. Initialize must run before other calls, since the launcher is dereferenced
 * without checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Logging;

namespace IxsaZo
{
    /// <summary>
    /// Manager to handle showing only one dialog at a time across the app.
    /// </summary>
    public class DialogManager : IDisposable
    {
        #region Internal Classes

        public interface IDialogLauncher
        {
            event EventHandler DialogClosed;
            event EventHandler BecameReady;
            bool Ready { get; }
            bool LaunchDialog(DialogType dialogType);
            bool LaunchDialog(DialogType dialogType, object data);
        }

        public class DialogClosedEventArgs : EventArgs
        {
            public DialogClosedEventArgs(DialogType dialogType, object result, bool canceled)
            {
                this.DialogType = dialogType;
                Result = result;
                Canceled = canceled;
            }

            public DialogType DialogType { get; }
            public object Result { get; }
            public bool Canceled { get; }
        }

        /// <summary>
        /// A queued dialog together with the data to pass to the launcher.
        /// </summary>
        private class DialogStackEntry
        {
            public DialogStackEntry(DialogType dialogType, object data)
            {
                DialogType = dialogType;
                Data = data;
            }

            public DialogType DialogType { get; }
            public object Data { get; }
        }

        #endregion

        public enum DialogType
        {
            RequiredUpdate = 0,
            ExpandedPlayer,
            RatingNag,
            RatingNagReview,
            RatingNagEmailSupport,
            Privacy,
            PrivacySettings,
            MidrollAd,
            TagSelect,
            TurnOnEventReminders,
            PlaylistEnd,
        }

        public static DialogManager Instance { get; private set; }

        public event EventHandler<DialogClosedEventArgs> DialogClosed;

        private DialogManager() { }

        private readonly Logger logger = LogManager.GetLogger("DialogManager");

        private IDialogLauncher dialogLauncher;
        private readonly Stack<DialogStackEntry> dialogStack = new Stack<DialogStackEntry>();
        /// <summary>
        /// The dialog that OnLauncherBecameReady launches ahead of anything on the stack.
        /// </summary>
        private DialogType? dialogToLaunchWhenReady;
        private object dataForDialogToLaunchWhenReady;
        /// <summary>
        /// Kept so RelaunchCurrentDialog can relaunch the open dialog with the same data.
        /// </summary>
        private object dataForOpenedDialog;

        [CanBeNull]
        public DialogType? OpenedDialog { get; private set; }

        private IDialogLauncher DialogLauncher
        {
            set
            {
                // Reassigning the same launcher returns early so its handlers are not attached
                // twice.
                if (dialogLauncher == value)
                {
                    return;
                }

                // Cleanup from previous instance
                if (dialogLauncher != null)
                {
                    // Detaching from the old launcher stops its events from driving this manager
                    // after a swap.
                    dialogLauncher.DialogClosed -= OnDialogClosed;
                    dialogLauncher.BecameReady -= OnLauncherBecameReady;
                }

                dialogLauncher = value;

                dialogLauncher.DialogClosed += OnDialogClosed;
                dialogLauncher.BecameReady += OnLauncherBecameReady;

                logger.Info("DialogManager initialized with a dialogLauncher.");
            }
        }

        /// <summary>
        /// Repeated calls reuse the existing singleton and only swap its launcher.
        /// </summary>
        public static DialogManager Initialize(IDialogLauncher dialogLauncher)
        {
            if (Instance == null)
            {
                Instance = new DialogManager();
            }

            if (dialogLauncher == null)
            {
                throw new ArgumentNullException(nameof(dialogLauncher));
            }
            Instance.DialogLauncher = dialogLauncher;

            return Instance;
        }

        public void LaunchDialogNext(DialogType dialogType, object data = null)
        {
            logger.Debug("LaunchDialogNext: type: {0}", dialogType);

            if (!dialogLauncher.Ready)
            {
                // Something is already waiting, so this request goes on the stack behind it.
                if (OpenedDialog.HasValue || dialogToLaunchWhenReady.HasValue)
                {
                    logger.Info("LaunchDialogNext: launcher is not ready, queuing dialog '{0}'", dialogType);
                    QueueDialog(dialogType, data);
                }
                else
                {
                    logger.Info("LaunchDialogNext: launcher is not ready, and nothing currently queued, ensuring '{0}' is the very first dialog when ready.", dialogType);
                    dialogToLaunchWhenReady = dialogType;
                    dataForDialogToLaunchWhenReady = data;
                }

                return;
            }

            // Launches directly only when nothing is open or queued; a failed launch here is
            // logged and the request is dropped, not queued.
            if (OpenedDialog == null && dialogStack.Count == 0)
            {
                if (dialogLauncher.LaunchDialog(dialogType, data))
                {
                    logger.Info("Successfully launched dialog of type {0}", dialogType);
                    OpenedDialog = dialogType;
                    dataForOpenedDialog = data;
                }
                else
                {
                    logger.Info("Unable to launch dialog of type {0}", dialogType);
                }
            }
            else
            {
                QueueDialog(dialogType, data);
            }
        }

        /// <summary>
        /// Unstable; the caller should be subscribed to the <see cref="DialogClosed"/> event just before
        /// calling this method to ensure the resulting Task doesn't disappear before we can act
        /// on the results.
        /// </summary>
        public Task<object> LaunchAndWaitForResult(DialogType dialogType, object data = null)
        {
            var tcs = new TaskCompletionSource<object>();

            void OnDialogClosed(object sender, DialogClosedEventArgs args)
            {
                // Ignores closes of other dialog types and unsubscribes after the first matching
                // close, so a later close of the same type cannot complete the task again.
                if (args.DialogType != dialogType)
                {
                    return;
                }

                this.DialogClosed -= OnDialogClosed;

                if (args.Canceled)
                {
                    tcs.SetCanceled();
                }
                else
                {
                    tcs.SetResult(args.Result);
                }
            }

            this.DialogClosed += OnDialogClosed;

            // If a dialog of this type is already open or queued, the request is dropped, but the
            // handler still completes when that existing dialog closes.
            this.LaunchDialogNext(dialogType, data);

            return tcs.Task;
        }

        public void RelaunchCurrentDialog()
        {
            if (OpenedDialog == null)
            {
                return;
            }

            // When the launcher is not ready the open dialog moves into the pending slot, so
            // OnLauncherBecameReady relaunches it.
            if (!dialogLauncher.Ready)
            {
                dialogToLaunchWhenReady = OpenedDialog;
                dataForDialogToLaunchWhenReady = dataForOpenedDialog;
                OpenedDialog = null;
                dataForOpenedDialog = null;
                return;
            }

            LaunchOrMoveOn(OpenedDialog.Value, dataForOpenedDialog);
        }

        /// <summary>
        /// Clears all queued and open state and the singleton, so the next Initialize creates a
        /// fresh manager; launcher handlers are not detached here.
        /// </summary>
        public void Dispose()
        {
            dialogStack.Clear();
            OpenedDialog = null;
            dataForOpenedDialog = null;
            dialogToLaunchWhenReady = null;
            dataForDialogToLaunchWhenReady = null;
            dialogLauncher = null;
            Instance = null;
        }

        #region Handlers

        private void OnDialogClosed(object sender, EventArgs args)
        {
            // A close reported with no tracked open dialog cancels the pending dialog, if any,
            // instead of launching from the stack.
            if (!OpenedDialog.HasValue)
            {
                if (dialogToLaunchWhenReady.HasValue)
                {
                    logger.Debug("Dialog closed reported when no dialog open, clearing dialog to launch when ready.");
                    dialogToLaunchWhenReady = null;
                    dataForDialogToLaunchWhenReady = null;
                }
                else
                {
                    logger.Debug("Dialog closed reported, though we weren't aware of an open dialog.");
                }

                return;
            }

            logger.Info("Dialog closed: '{0}'", OpenedDialog.Value);

            this.OpenedDialog = null;
            dataForOpenedDialog = null;

            if (args is DialogClosedEventArgs dialogClosedEventArgs)
            {
                // Subscribers get the result before the next dialog launches; launchers that send
                // plain EventArgs raise no DialogClosed event.
                this.DialogClosed?.Invoke(this, dialogClosedEventArgs);
            }

            LaunchNextDialogFromStack();
        }

        private void OnLauncherBecameReady(object sender, EventArgs args)
        {
            // A dialog is already showing; the queue waits for its close.
            if (OpenedDialog.HasValue)
            {
                return;
            }

            // The pending slot takes precedence over the stack.
            if (dialogToLaunchWhenReady.HasValue)
            {
                var dialogType = dialogToLaunchWhenReady.Value;
                dialogToLaunchWhenReady = null;
                var data = dataForDialogToLaunchWhenReady;
                dataForDialogToLaunchWhenReady = null;
                LaunchOrMoveOn(dialogType, data);
            }
            else
            {
                LaunchNextDialogFromStack();
            }
        }

        private void LaunchOrMoveOn(DialogType dialogType, object data = null)
        {
            // Does nothing while the launcher is not ready, leaving the current state untouched.
            if (!dialogLauncher.Ready)
            {
                return;
            }

            if (dialogLauncher.LaunchDialog(dialogType, data))
            {
                OpenedDialog = dialogType;
                dataForOpenedDialog = data;
            }
            else
            {
                // A failed launch clears the open dialog and moves on to the stack.
                OpenedDialog = null;
                dataForOpenedDialog = null;

                LaunchNextDialogFromStack();
            }
        }

        #endregion

        private void QueueDialog(DialogType dialogType, object data)
        {
            // Deduplicates by type across the stack, the open dialog and the pending slot; e.g.
            // queuing RatingNag while RatingNag is open is ignored, along with its data.
            if (dialogStack.All(item => item.DialogType != dialogType) && OpenedDialog != dialogType && dialogToLaunchWhenReady != dialogType)
            {
                logger.Info("QueueDialog: adding '{0}' to be launched next.", dialogType);
                dialogStack.Push(new DialogStackEntry(dialogType, data));
            }
            else
            {
                logger.Info("QueueDialog: dialog '{0}' is already open or queued, not adding.", dialogType);
            }
        }

        private void LaunchNextDialogFromStack()
        {
            // Nothing left to show.
            if (dialogStack.Count == 0)
            {
                logger.Debug("LaunchNextDialogFromStack: no more dialogs queued.");
                return;
            }

            // Leaves the stack intact so a later BecameReady can resume it.
            if (!dialogLauncher.Ready)
            {
                logger.Debug("LaunchNextDialogFromStack: launcher isn't currently ready, aborting.");
                return;
            }

            // The stack is last-in first-out, so the most recently queued dialog is launched next.
            var entry = dialogStack.Pop();
            if (dialogLauncher.LaunchDialog(entry.DialogType, entry.Data))
            {
                logger.Info("LaunchNextDialogFromStack: launched '{0}'", entry);
                OpenedDialog = entry.DialogType;
                dataForOpenedDialog = entry.Data;
            }
            else
            {
                logger.Debug("LaunchNextDialogFromStack: launching '{0}' failed, moving on to next one.", entry.DialogType);
                // A failed entry is discarded and the next is tried, repeating until one launches
                // or the stack is empty.
                this.LaunchNextDialogFromStack();
            }
        }
    }
}
