/*
 * Tracks Bluetooth audio devices so that playback can react to them. A broadcast receiver narrows
 * ACL connect and disconnect intents to audio/video class devices and forwards them. A headset
 * profile proxy seeds which device is connected at start. The manager keeps one connected flag and
 * one address. If a device connects while audio is active and none was recorded, it raises
 * ShouldRestartPlayback. If the recorded device drops while audio is active, it raises
 * ShouldInterruptPlayback. The owner must register Receiver with IntentFilter.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using IxsaZo.Logging;
using IxsaZo.Playback;
using Application = Android.App.Application;

namespace IxsaZo.Android.Playback
{
	public class BluetoothPlaybackManager
	{
		public class BluetoothBroadcastReceiver : BroadcastReceiver
		{
			/// <summary>
			/// Built lazily on first access and shared by every receiver instance.
			/// </summary>
			private static IntentFilter intentFilter;
			private readonly BluetoothPlaybackManager bluetoothPlaybackManager;
			private readonly Logger logger = LogManager.GetLogger("BluetoothPlaybackManager.BluetoothBroadcastReceiver");

			public BluetoothBroadcastReceiver(BluetoothPlaybackManager bluetoothPlaybackManager)
			{
				this.bluetoothPlaybackManager = bluetoothPlaybackManager;
			}

			public static IntentFilter IntentFilter
			{
				get {
					if (intentFilter != null) {
						return intentFilter;
					}

					intentFilter = new IntentFilter();
					intentFilter.AddAction(BluetoothDevice.ActionAclConnected);
					// Disconnect-requested intents pass this filter but match no case in
					// OnReceive, so they are only logged.
					intentFilter.AddAction(BluetoothDevice.ActionAclDisconnectRequested);
					intentFilter.AddAction(BluetoothDevice.ActionAclDisconnected);

					return intentFilter;
				}
			}

			public override void OnReceive(Context context, Intent intent)
			{
				logger.Debug("Received intent with action {0}", intent.Action);
				var device = intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;

				if (device == null) {
					logger.Debug("Device is null, ignoring");
					return;
				}

				var deviceClass = device.BluetoothClass;
				const int audio_device_class_filter = (int)MajorDeviceClass.AudioVideo;
				// Devices with no class, or with a major class other than audio/video, are dropped
				// before the action is looked at.
				if (deviceClass == null || (int)deviceClass.MajorDeviceClass != audio_device_class_filter) {
					logger.Debug("Device is of irrelevant major class {0}, ignoring", device.BluetoothClass?.MajorDeviceClass);
					return;
				}

				switch (intent.Action) {
					case BluetoothDevice.ActionAclConnected:
						bluetoothPlaybackManager.OnDeviceConnected(new BluetoothConnectionEventArgs(device));
						break;
					case BluetoothDevice.ActionAclDisconnected:
						bluetoothPlaybackManager.OnDeviceDisconnected(new BluetoothConnectionEventArgs(device));
						break;
				}
			}
		}

		public class BluetoothConnectionEventArgs : EventArgs
		{
			public BluetoothConnectionEventArgs(BluetoothDevice device)
			{
				Device = device;
			}

			public BluetoothDevice Device { get; }
		}

		public class BluetoothProfileListener : Java.Lang.Object, IBluetoothProfileServiceListener
		{
			private readonly BluetoothPlaybackManager manager;

			public BluetoothProfileListener(BluetoothPlaybackManager manager)
			{
				this.manager = manager;
			}

			public BluetoothHeadset BtHeadset { get; private set; }

			public void OnServiceConnected(ProfileType profile, IBluetoothProfile proxy)
			{
				// Only the headset profile is tracked. UpdatedBluetooth reads the proxy once and
				// then closes it.
				if (profile == ProfileType.Headset) {
					BtHeadset = (BluetoothHeadset)proxy;
					manager.UpdatedBluetooth();
				}
			}

			public void OnServiceDisconnected(ProfileType profile)
			{
				if (profile == ProfileType.Headset) {
					BtHeadset = null;
					manager.UpdatedBluetooth();
				}
			}
		}

		private readonly AudioPlayer audioPlayer;
		private readonly Logger logger = LogManager.GetLogger("BluetoothPlaybackManager");
		private bool connected;
		private string connectedAddress;
		private BluetoothAdapter adapter;
		private BluetoothProfileListener profileListener;

		public BluetoothPlaybackManager(AudioPlayer audioPlayer)
		{
			this.audioPlayer = audioPlayer;
			CheckCurrentConnections();
			Receiver = new BluetoothBroadcastReceiver(this);
		}

		private bool IsPlaying
		{
			// Any state other than Idle counts as playing.
			get { return audioPlayer.State != BaseAudioPlayer.PlayerState.Idle; }
		}

		public BluetoothBroadcastReceiver Receiver { get; }
		public event EventHandler ShouldRestartPlayback;
		public event EventHandler ShouldInterruptPlayback;

		public void CheckCurrentConnections()
		{
			// The proxy arrives asynchronously in the listener, which calls UpdatedBluetooth. With
			// no adapter, nothing happens.
			profileListener = new BluetoothProfileListener(this);
			adapter = BluetoothAdapter.DefaultAdapter;
			adapter?.GetProfileProxy(Application.Context, profileListener, ProfileType.Headset);
		}

		public void UpdatedBluetooth()
		{
			// State is rebuilt from scratch on every update.
			connected = false;
			connectedAddress = null;

			var devices = profileListener?.BtHeadset?.ConnectedDevices;
			// No proxy or no connected devices leaves the manager disconnected with no address.
			if (devices == null || devices.Count < 1) {
				adapter?.CloseProfileProxy(ProfileType.Headset, profileListener?.BtHeadset);
				return;
			}

			foreach (BluetoothDevice device in devices) {
				// A device with an active audio link is preferred; if none has one, the first
				// connected device is recorded instead.
				if (profileListener.BtHeadset?.IsAudioConnected(device) ?? false) {
					connected = true;
					connectedAddress = device.Address;
					break;
				}
			}

			if (!connected) {
				connected = true;
				connectedAddress = devices[0].Address;
			}

			// The proxy is closed after this one read, so later changes reach the manager only
			// through broadcasts.
			adapter?.CloseProfileProxy(ProfileType.Headset, profileListener.BtHeadset);
		}

		private void OnDeviceConnected(BluetoothConnectionEventArgs args)
		{
			logger.Info("Device connected. Name: \"{0}\"; Address: \"{1}\"", args.Device.Name, args.Device.Address);

			// Nothing is recorded when idle or already connected, so a connect while idle does not
			// set the address.
			if (IsPlaying && !connected) {
				logger.Info("Device connected: Audio was playing and not previously connected. Should restart audio.");
				ShouldRestartPlayback?.Invoke(this, null);
				connected = true;
				connectedAddress = args.Device.Address;
			}
		}

		private void OnDeviceDisconnected(BluetoothConnectionEventArgs args)
		{
			logger.Info("Device disconnected. Name: \"{0}\"; Address: \"{1}\"", args.Device.Name, args.Device.Address);

			// Only the recorded device matters. With no recorded address, every disconnect is
			// ignored.
			if (!args.Device.Address.Equals(connectedAddress)) {
				return;
			}

			// Cleared even when idle, so the next connect during playback can trigger a restart.
			connected = false;

			if (IsPlaying) {
				logger.Info("Device disconnected. Assuming we were playing through it, so now stopping.");
				ShouldInterruptPlayback?.Invoke(this, null);
			}
		}
	}
}
