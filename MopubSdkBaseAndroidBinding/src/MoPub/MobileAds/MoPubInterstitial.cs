/*
 * Binds the Java interstitial ad and turns its listener callbacks into C# events. The five
 * EventArgs classes carry each callback's arguments, and IInterstitialAdListenerImplementor is a
 * Java-visible object that raises the matching handler with the interstitial as sender.
 * Subscribing to any event goes through EventHelper, which creates or reuses one implementor held
 * by a weak reference and installs it through the InterstitialAdListener setter; that setter also
 * stores it in the listener field. Load reads that field and, about 100 ms later, reports a
 * NetworkNoFill failure on the main thread, so the listener must be set before Load.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace MoPub.MobileAds {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']"
	[global::Android.Runtime.Register ("com/mopub/mobileads/MoPubInterstitial", DoNotGenerateAcw=true)]
	public partial class MoPubInterstitial : global::Java.Lang.Object {

		// event args for com.mopub.mobileads.MoPubInterstitial.InterstitialAdListener.onInterstitialClicked
		public partial class InterstitialClickedEventArgs : global::System.EventArgs {

			/// <summary>
			/// Keeps the interstitial that raised the callback; P0 returns it unchanged.
			/// </summary>
			public InterstitialClickedEventArgs (global::MoPub.MobileAds.MoPubInterstitial p0)
			{
				this.p0 = p0;
			}

			global::MoPub.MobileAds.MoPubInterstitial p0;
			public global::MoPub.MobileAds.MoPubInterstitial P0 {
				get { return p0; }
			}
		}

		// event args for com.mopub.mobileads.MoPubInterstitial.InterstitialAdListener.onInterstitialDismissed
		public partial class InterstitialDismissedEventArgs : global::System.EventArgs {

			/// <summary>
			/// Keeps the interstitial whose ad was dismissed.
			/// </summary>
			public InterstitialDismissedEventArgs (global::MoPub.MobileAds.MoPubInterstitial p0)
			{
				this.p0 = p0;
			}

			global::MoPub.MobileAds.MoPubInterstitial p0;
			public global::MoPub.MobileAds.MoPubInterstitial P0 {
				get { return p0; }
			}
		}

		// event args for com.mopub.mobileads.MoPubInterstitial.InterstitialAdListener.onInterstitialFailed
		public partial class InterstitialFailedEventArgs : global::System.EventArgs {

			/// <summary>
			/// Pairs the interstitial with the error code of the failure; when the failure comes
			/// from Load, P1 is NetworkNoFill.
			/// </summary>
			public InterstitialFailedEventArgs (global::MoPub.MobileAds.MoPubInterstitial p0, global::MoPub.MobileAds.MoPubErrorCode p1)
			{
				this.p0 = p0;
				this.p1 = p1;
			}

			global::MoPub.MobileAds.MoPubInterstitial p0;
			public global::MoPub.MobileAds.MoPubInterstitial P0 {
				get { return p0; }
			}

			global::MoPub.MobileAds.MoPubErrorCode p1;
			public global::MoPub.MobileAds.MoPubErrorCode P1 {
				get { return p1; }
			}
		}

		// event args for com.mopub.mobileads.MoPubInterstitial.InterstitialAdListener.onInterstitialLoaded
		public partial class InterstitialLoadedEventArgs : global::System.EventArgs {

			/// <summary>
			/// Keeps the interstitial whose ad loaded.
			/// </summary>
			public InterstitialLoadedEventArgs (global::MoPub.MobileAds.MoPubInterstitial p0)
			{
				this.p0 = p0;
			}

			global::MoPub.MobileAds.MoPubInterstitial p0;
			public global::MoPub.MobileAds.MoPubInterstitial P0 {
				get { return p0; }
			}
		}

		// event args for com.mopub.mobileads.MoPubInterstitial.InterstitialAdListener.onInterstitialShown
		public partial class InterstitialShownEventArgs : global::System.EventArgs {

			/// <summary>
			/// Keeps the interstitial whose ad was shown.
			/// </summary>
			public InterstitialShownEventArgs (global::MoPub.MobileAds.MoPubInterstitial p0)
			{
				this.p0 = p0;
			}

			global::MoPub.MobileAds.MoPubInterstitial p0;
			public global::MoPub.MobileAds.MoPubInterstitial P0 {
				get { return p0; }
			}
		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubInterstitial.InterstitialAdListener']"
		[Register ("com/mopub/mobileads/MoPubInterstitial$InterstitialAdListener", "", "MoPub.MobileAds.MoPubInterstitial/IInterstitialAdListenerInvoker")]
		public partial interface IInterstitialAdListener : IJavaObject {

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubInterstitial.InterstitialAdListener']/method[@name='onInterstitialClicked']"
			[Register ("onInterstitialClicked", "(Lcom/mopub/mobileads/MoPubInterstitial;)V", "GetOnInterstitialClicked_Lcom_mopub_mobileads_MoPubInterstitial_Handler:MoPub.MobileAds.MoPubInterstitial/IInterstitialAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnInterstitialClicked (global::MoPub.MobileAds.MoPubInterstitial p0);

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubInterstitial.InterstitialAdListener']/method[@name='onInterstitialDismissed']"
			[Register ("onInterstitialDismissed", "(Lcom/mopub/mobileads/MoPubInterstitial;)V", "GetOnInterstitialDismissed_Lcom_mopub_mobileads_MoPubInterstitial_Handler:MoPub.MobileAds.MoPubInterstitial/IInterstitialAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnInterstitialDismissed (global::MoPub.MobileAds.MoPubInterstitial p0);

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubInterstitial.InterstitialAdListener']/method[@name='onInterstitialFailed']"
			[Register ("onInterstitialFailed", "(Lcom/mopub/mobileads/MoPubInterstitial;Lcom/mopub/mobileads/MoPubErrorCode;)V", "GetOnInterstitialFailed_Lcom_mopub_mobileads_MoPubInterstitial_Lcom_mopub_mobileads_MoPubErrorCode_Handler:MoPub.MobileAds.MoPubInterstitial/IInterstitialAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnInterstitialFailed (global::MoPub.MobileAds.MoPubInterstitial p0, global::MoPub.MobileAds.MoPubErrorCode p1);

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubInterstitial.InterstitialAdListener']/method[@name='onInterstitialLoaded']"
			[Register ("onInterstitialLoaded", "(Lcom/mopub/mobileads/MoPubInterstitial;)V", "GetOnInterstitialLoaded_Lcom_mopub_mobileads_MoPubInterstitial_Handler:MoPub.MobileAds.MoPubInterstitial/IInterstitialAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnInterstitialLoaded (global::MoPub.MobileAds.MoPubInterstitial p0);

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubInterstitial.InterstitialAdListener']/method[@name='onInterstitialShown']"
			[Register ("onInterstitialShown", "(Lcom/mopub/mobileads/MoPubInterstitial;)V", "GetOnInterstitialShown_Lcom_mopub_mobileads_MoPubInterstitial_Handler:MoPub.MobileAds.MoPubInterstitial/IInterstitialAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnInterstitialShown (global::MoPub.MobileAds.MoPubInterstitial p0);
		}

		[global::Android.Runtime.Register ("mono/com/mopub/mobileads/MoPubInterstitial_InterstitialAdListenerImplementor")]
		internal sealed partial class IInterstitialAdListenerImplementor : global::Java.Lang.Object, IInterstitialAdListener {

			/// <summary>
			/// Object passed as sender to every handler: the interstitial that created this
			/// implementor.
			/// </summary>
			object sender;

			/// <summary>
			/// Creates the Java implementor class by its JNI name with its no-argument constructor,
			/// so Java can call the five listener methods back into this object.
			/// </summary>
			public IInterstitialAdListenerImplementor (object sender)
				: base (
					global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/mopub/mobileads/MoPubInterstitial_InterstitialAdListenerImplementor", "()V"),
					JniHandleOwnership.TransferLocalRef)
			{
				// Finishes construction on the handle the base constructor already took over.
				global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
				this.sender = sender;
			}

#pragma warning disable 0649
			/// <summary>
			/// A public field rather than an event, so EventHelper can add and remove delegates
			/// directly; null until a handler is added.
			/// </summary>
			public EventHandler<InterstitialClickedEventArgs> OnInterstitialClickedHandler;
#pragma warning restore 0649

			public void OnInterstitialClicked (global::MoPub.MobileAds.MoPubInterstitial p0)
			{
				// Copying to a local first means a handler removed on another thread between the
				// check and the call can't cause a call through null.
				var __h = OnInterstitialClickedHandler;
				if (__h != null)
					__h (sender, new InterstitialClickedEventArgs (p0));
			}

#pragma warning disable 0649
			public EventHandler<InterstitialDismissedEventArgs> OnInterstitialDismissedHandler;
#pragma warning restore 0649

			public void OnInterstitialDismissed (global::MoPub.MobileAds.MoPubInterstitial p0)
			{
				var __h = OnInterstitialDismissedHandler;
				if (__h != null)
					__h (sender, new InterstitialDismissedEventArgs (p0));
			}

#pragma warning disable 0649
			public EventHandler<InterstitialFailedEventArgs> OnInterstitialFailedHandler;
#pragma warning restore 0649

			public void OnInterstitialFailed (global::MoPub.MobileAds.MoPubInterstitial p0, global::MoPub.MobileAds.MoPubErrorCode p1)
			{
				// The error code travels from the Java callback into
				// InterstitialFailedEventArgs.P1 unchanged.
				var __h = OnInterstitialFailedHandler;
				if (__h != null)
					__h (sender, new InterstitialFailedEventArgs (p0, p1));
			}

#pragma warning disable 0649
			public EventHandler<InterstitialLoadedEventArgs> OnInterstitialLoadedHandler;
#pragma warning restore 0649

			public void OnInterstitialLoaded (global::MoPub.MobileAds.MoPubInterstitial p0)
			{
				var __h = OnInterstitialLoadedHandler;
				if (__h != null)
					__h (sender, new InterstitialLoadedEventArgs (p0));
			}

#pragma warning disable 0649
			public EventHandler<InterstitialShownEventArgs> OnInterstitialShownHandler;
#pragma warning restore 0649

			public void OnInterstitialShown (global::MoPub.MobileAds.MoPubInterstitial p0)
			{
				var __h = OnInterstitialShownHandler;
				if (__h != null)
					__h (sender, new InterstitialShownEventArgs (p0));
			}

			/// <summary>
			/// True only when all five handlers are null; RemoveEventHandler uses it to decide the
			/// implementor is no longer needed and to clear the Java listener.
			/// </summary>
			internal static bool __IsEmpty (IInterstitialAdListenerImplementor value)
			{
				return value.OnInterstitialClickedHandler == null && value.OnInterstitialDismissedHandler == null && value.OnInterstitialFailedHandler == null && value.OnInterstitialLoadedHandler == null && value.OnInterstitialShownHandler == null;
			}
		}

		/// <summary>
		/// Peer table shared by every interstitial for JNI lookups on the Java class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/mobileads/MoPubInterstitial", typeof (MoPubInterstitial));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected MoPubInterstitial (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/constructor[@name='MoPubInterstitial' and count(parameter)=2 and parameter[1][@type='android.app.Activity'] and parameter[2][@type='java.lang.String']]"
		[Register (".ctor", "(Landroid/app/Activity;Ljava/lang/String;)V", "")]
		public unsafe MoPubInterstitial (global::Android.App.Activity activity, string adUnitId) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Constructor signature: an Activity and a String, returning void.
			const string __id = "(Landroid/app/Activity;Ljava/lang/String;)V";

			// A handle already set means the runtime is binding this wrapper to an existing Java
			// object, so no new one is created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Java string local reference for the ad unit id, deleted in the finally block.
			IntPtr native_adUnitId = JNIEnv.NewString (adUnitId);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// A null activity reaches the Java constructor as a zero handle.
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				__args [1] = new JniArgumentValue (native_adUnitId);
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			} finally {
				// Frees the string reference and keeps the activity alive until construction has
				// used its handle.
				JNIEnv.DeleteLocalRef (native_adUnitId);
				global::System.GC.KeepAlive (activity);
			}
		}

		/// <summary>
		/// The getter asks Java for its listener and wraps it, without reading the listener field;
		/// the setter passes the handle to Java and then records the value for Load.
		/// </summary>
		public unsafe global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener InterstitialAdListener {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/method[@name='getInterstitialAdListener' and count(parameter)=0]"
			[Register ("getInterstitialAdListener", "()Lcom/mopub/mobileads/MoPubInterstitial$InterstitialAdListener;", "")]
			get {
				const string __id = "getInterstitialAdListener.()Lcom/mopub/mobileads/MoPubInterstitial$InterstitialAdListener;";
				try {
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/method[@name='setInterstitialAdListener' and count(parameter)=1 and parameter[1][@type='com.mopub.mobileads.MoPubInterstitial.InterstitialAdListener']]"
			[Register ("setInterstitialAdListener", "(Lcom/mopub/mobileads/MoPubInterstitial$InterstitialAdListener;)V", "")]
			set {
				const string __id = "setInterstitialAdListener.(Lcom/mopub/mobileads/MoPubInterstitial$InterstitialAdListener;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// A null value sends a zero handle, clearing the Java listener, and also sets
					// the listener field to null.
					__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
					// The SDK isn't here: the interstitial keeps its listener, as the Java object would.
					listener = value;
				} finally {
					global::System.GC.KeepAlive (value);
				}
			}
		}

		public unsafe bool IsReady {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/method[@name='isReady' and count(parameter)=0]"
			[Register ("isReady", "()Z", "")]
			get {
				const string __id = "isReady.()Z";
				try {
					// The answer comes from Java on each read; nothing in this class sets it.
					var __rm = _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		public unsafe string Keywords {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/method[@name='getKeywords' and count(parameter)=0]"
			[Register ("getKeywords", "()Ljava/lang/String;", "")]
			get {
				const string __id = "getKeywords.()Ljava/lang/String;";
				try {
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					// GetString converts the Java string and takes ownership of its local
					// reference.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/method[@name='setKeywords' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("setKeywords", "(Ljava/lang/String;)V", "")]
			set {
				const string __id = "setKeywords.(Ljava/lang/String;)V";
				// The local string reference is deleted in the finally block even if the Java call
				// throws.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/method[@name='destroy' and count(parameter)=0]"
		[Register ("destroy", "()V", "")]
		public unsafe void Destroy ()
		{
			const string __id = "destroy.()V";
			try {
				// Only forwards to Java destroy; the listener field keeps its value.
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/method[@name='load' and count(parameter)=0]"
		[Register ("load", "()V", "")]
		public unsafe void Load ()
		{
			const string __id = "load.()V";
			try {
				// After the Java call returns, the listener in place now is captured, so setting a
				// different listener later doesn't redirect this callback.
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, null);
				// The SDK isn't here: no ad network fills the request, so the listener hears, once the
				// ad server's answer would be in, on the main thread, that there was no fill.
				var adListener = listener;
				// Task.Delay waits AdServerAnswerTime, the continuation runs on a pool thread and
				// the Handler posts to the main looper; for example Load at t=0 reaches
				// OnInterstitialFailed(this, NetworkNoFill) no earlier than 100 ms later, on the
				// main thread, and a null listener gets nothing. Each Load schedules its own
				// callback, so two loads give two failures.
				global::System.Threading.Tasks.Task.Delay (AdServerAnswerTime).ContinueWith (_ =>
					new global::Android.OS.Handler (global::Android.OS.Looper.MainLooper).Post (() => adListener?.OnInterstitialFailed (this, MoPubErrorCode.NetworkNoFill)));
			} finally {
			}
		}

		/// <summary>
		/// Delay before Load reports its failure: 100 ms.
		/// </summary>
		static readonly TimeSpan AdServerAnswerTime = TimeSpan.FromMilliseconds (100);
		/// <summary>
		/// Last value given to the InterstitialAdListener setter, read by Load; null until set, or
		/// after null is set.
		/// </summary>
		IInterstitialAdListener listener;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubInterstitial']/method[@name='show' and count(parameter)=0]"
		[Register ("show", "()Z", "")]
		public unsafe bool Show ()
		{
			const string __id = "show.()Z";
			try {
				// Returns the Java result as is.
				var __rm = _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
				return __rm;
			} finally {
			}
		}

#pragma warning disable 0649
		/// <summary>
		/// Weak reference to the shared implementor; EventHelper reads and replaces it by ref, so
		/// all five events add their handlers to the same implementor while it is alive.
		/// </summary>
		WeakReference weak_implementor_InterstitialAdListener;
#pragma warning restore 0649

		/// <summary>
		/// Factory EventHelper calls when no live implementor exists; the interstitial becomes the
		/// sender.
		/// </summary>
		IInterstitialAdListenerImplementor __CreateIInterstitialAdListenerImplementor ()
		{
			return new IInterstitialAdListenerImplementor (this);
		}

		public event EventHandler<InterstitialClickedEventArgs> InterstitialClicked {
			add {
				// If no live implementor is found, EventHelper creates one and installs it through
				// the InterstitialAdListener setter, which also stores it for Load; then this
				// handler is added to it.
				global::Java.Interop.EventHelper.AddEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						__CreateIInterstitialAdListenerImplementor,
						__v => InterstitialAdListener = __v,
						__h => __h.OnInterstitialClickedHandler += value);
			}
			remove {
				// Removes the handler; when __IsEmpty then reports no handlers left, EventHelper
				// sets InterstitialAdListener to null, which clears both the Java listener and the
				// listener field.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor.__IsEmpty,
						__v => InterstitialAdListener = null,
						__h => __h.OnInterstitialClickedHandler -= value);
			}
		}

		public event EventHandler<InterstitialDismissedEventArgs> InterstitialDismissed {
			add {
				// Same shared implementor as InterstitialClicked; only the handler field differs.
				global::Java.Interop.EventHelper.AddEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						__CreateIInterstitialAdListenerImplementor,
						__v => InterstitialAdListener = __v,
						__h => __h.OnInterstitialDismissedHandler += value);
			}
			remove {
				// Clears the listener only when no handler of any of the five events remains.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor.__IsEmpty,
						__v => InterstitialAdListener = null,
						__h => __h.OnInterstitialDismissedHandler -= value);
			}
		}

		public event EventHandler<InterstitialFailedEventArgs> InterstitialFailed {
			add {
				// Subscribing here is what lets Load's NetworkNoFill failure reach C# code: the
				// implementor becomes the listener that Load captures.
				global::Java.Interop.EventHelper.AddEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						__CreateIInterstitialAdListenerImplementor,
						__v => InterstitialAdListener = __v,
						__h => __h.OnInterstitialFailedHandler += value);
			}
			remove {
				// Removing the last handler of every event also leaves Load with a null listener,
				// so later failures reach no one.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor.__IsEmpty,
						__v => InterstitialAdListener = null,
						__h => __h.OnInterstitialFailedHandler -= value);
			}
		}

		public event EventHandler<InterstitialLoadedEventArgs> InterstitialLoaded {
			add {
				// Same shared implementor; only the loaded handler field is touched.
				global::Java.Interop.EventHelper.AddEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						__CreateIInterstitialAdListenerImplementor,
						__v => InterstitialAdListener = __v,
						__h => __h.OnInterstitialLoadedHandler += value);
			}
			remove {
				// Clears the listener only when every handler field is empty.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor.__IsEmpty,
						__v => InterstitialAdListener = null,
						__h => __h.OnInterstitialLoadedHandler -= value);
			}
		}

		public event EventHandler<InterstitialShownEventArgs> InterstitialShown {
			add {
				// Same shared implementor; only the shown handler field is touched.
				global::Java.Interop.EventHelper.AddEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						__CreateIInterstitialAdListenerImplementor,
						__v => InterstitialAdListener = __v,
						__h => __h.OnInterstitialShownHandler += value);
			}
			remove {
				// Clears the listener only when every handler field is empty.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListener, global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor>(
						ref weak_implementor_InterstitialAdListener,
						global::MoPub.MobileAds.MoPubInterstitial.IInterstitialAdListenerImplementor.__IsEmpty,
						__v => InterstitialAdListener = null,
						__h => __h.OnInterstitialShownHandler -= value);
			}
		}
	}
}
