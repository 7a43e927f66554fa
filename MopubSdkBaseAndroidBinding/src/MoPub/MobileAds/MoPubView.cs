/*
 * Wraps the Java banner view com.mopub.mobileads.MoPubView so .NET code can create it, set its ad
 * unit id, autorefresh flag and listener, load an ad and destroy it. Every member builds a
 * constant JNI id of the form "name.signature" and hands it to the class's shared _members table,
 * which finds the Java method or field and calls it. Instance calls are nonvirtual, so they always
 * run MoPubView's own Java implementation. IBannerAdListener declares the Java callbacks, and
 * MoPubAdSize wraps the Java enum whose MatchView constant LoadAd takes.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace MoPub.MobileAds {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']"
	[global::Android.Runtime.Register ("com/mopub/mobileads/MoPubView", DoNotGenerateAcw=true)]
	public partial class MoPubView : global::Android.Widget.FrameLayout {

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubView.BannerAdListener']"
		[Register ("com/mopub/mobileads/MoPubView$BannerAdListener", "", "MoPub.MobileAds.MoPubView/IBannerAdListenerInvoker")]
		public partial interface IBannerAdListener : IJavaObject {

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubView.BannerAdListener']/method[@name='onBannerClicked']"
			[Register ("onBannerClicked", "(Lcom/mopub/mobileads/MoPubView;)V", "GetOnBannerClicked_Lcom_mopub_mobileads_MoPubView_Handler:MoPub.MobileAds.MoPubView/IBannerAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnBannerClicked (global::MoPub.MobileAds.MoPubView p0);

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubView.BannerAdListener']/method[@name='onBannerCollapsed']"
			[Register ("onBannerCollapsed", "(Lcom/mopub/mobileads/MoPubView;)V", "GetOnBannerCollapsed_Lcom_mopub_mobileads_MoPubView_Handler:MoPub.MobileAds.MoPubView/IBannerAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnBannerCollapsed (global::MoPub.MobileAds.MoPubView p0);

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubView.BannerAdListener']/method[@name='onBannerExpanded']"
			[Register ("onBannerExpanded", "(Lcom/mopub/mobileads/MoPubView;)V", "GetOnBannerExpanded_Lcom_mopub_mobileads_MoPubView_Handler:MoPub.MobileAds.MoPubView/IBannerAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnBannerExpanded (global::MoPub.MobileAds.MoPubView p0);

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubView.BannerAdListener']/method[@name='onBannerFailed']"
			[Register ("onBannerFailed", "(Lcom/mopub/mobileads/MoPubView;Lcom/mopub/mobileads/MoPubErrorCode;)V", "GetOnBannerFailed_Lcom_mopub_mobileads_MoPubView_Lcom_mopub_mobileads_MoPubErrorCode_Handler:MoPub.MobileAds.MoPubView/IBannerAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnBannerFailed (global::MoPub.MobileAds.MoPubView p0, global::MoPub.MobileAds.MoPubErrorCode p1);

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubView.BannerAdListener']/method[@name='onBannerLoaded']"
			[Register ("onBannerLoaded", "(Lcom/mopub/mobileads/MoPubView;)V", "GetOnBannerLoaded_Lcom_mopub_mobileads_MoPubView_Handler:MoPub.MobileAds.MoPubView/IBannerAdListenerInvoker, MopubSdkBaseAndroidBinding")]
			void OnBannerLoaded (global::MoPub.MobileAds.MoPubView p0);
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView.MoPubAdSize']"
		[global::Android.Runtime.Register ("com/mopub/mobileads/MoPubView$MoPubAdSize", DoNotGenerateAcw=true)]
		public sealed partial class MoPubAdSize : global::Java.Lang.Enum {

			// Metadata.xml XPath field reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView.MoPubAdSize']/field[@name='MATCH_VIEW']"
			[Register ("MATCH_VIEW")]
			public static global::MoPub.MobileAds.MoPubView.MoPubAdSize MatchView {
				get {
					// The id is the static field's Java name, a dot, then its JNI type descriptor,
					// so the lookup matches only a field of type MoPubView$MoPubAdSize.
					const string __id = "MATCH_VIEW.Lcom/mopub/mobileads/MoPubView$MoPubAdSize;";

					// Each read goes back to Java, because the getter holds no cached copy of the
					// constant.
					var __v = _members.StaticFields.GetObjectValue (__id);
					// GetObject takes ownership of the local reference through TransferLocalRef,
					// so the caller never frees it. It returns the managed wrapper for that Java
					// object, making one if none is registered yet.
					return global::Java.Lang.Object.GetObject<global::MoPub.MobileAds.MoPubView.MoPubAdSize> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// The nested enum needs its own member table because it is a separate JNI class
			/// (MoPubView$MoPubAdSize), and its lookups must not go through the outer view's table.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/mobileads/MoPubView$MoPubAdSize", typeof (MoPubAdSize));

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// The only constructor is internal and takes an existing Java reference, so enum
			/// values come only from Java, through MatchView and GetObject.
			/// </summary>
			internal MoPubAdSize (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
		}

		/// <summary>
		/// One table is shared by every MoPubView instance. The constructor, AdUnitId,
		/// AutorefreshEnabled, BannerAdListener, Destroy and LoadAd all resolve their JNI ids
		/// through it, which caches each lookup after the first.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/mobileads/MoPubView", typeof (MoPubView));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType name the Java class and managed type this binding sits
		/// at. The binding runtime compares them with an object's actual type when it dispatches
		/// calls.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java MoPubView that already exists, using the ownership rule given in transfer,
		/// instead of creating a new Java object.
		/// </summary>
		protected MoPubView (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/constructor[@name='MoPubView' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe MoPubView (global::Android.Content.Context context) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "(Landroid/content/Context;)V";

			// A nonzero handle here means the Java object already exists and is bound to this
			// wrapper, so making a second one would orphan it.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null context is passed to Java as a null reference and is not rejected on the
				// managed side.
				__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				// StartCreateInstance is given the runtime type, so a managed subclass of
				// MoPubView gets its matching Java peer class rather than the plain Java
				// MoPubView.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
				// The handle is set between the start and finish steps, so the wrapper is already
				// tied to its Java object when FinishCreateInstance runs.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			} finally {
				// Keeps the context wrapper reachable until the JNI call returns. Otherwise a
				// collection during the call could release the handle passed in __args.
				global::System.GC.KeepAlive (context);
			}
		}

		public unsafe string AdUnitId {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/method[@name='getAdUnitId' and count(parameter)=0]"
			[Register ("getAdUnitId", "()Ljava/lang/String;", "")]
			get {
				const string __id = "getAdUnitId.()Ljava/lang/String;";
				try {
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					// GetString converts the returned Java string to a .NET string and frees the
					// local reference.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/method[@name='setAdUnitId' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("setAdUnitId", "(Ljava/lang/String;)V", "")]
			set {
				const string __id = "setAdUnitId.(Ljava/lang/String;)V";
				// NewString creates a Java string local reference for each set. The finally block
				// deletes it even when the Java setter throws, so repeated sets do not use up
				// local references.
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

		public unsafe bool AutorefreshEnabled {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/method[@name='getAutorefreshEnabled' and count(parameter)=0]"
			[Register ("getAutorefreshEnabled", "()Z", "")]
			get {
				const string __id = "getAutorefreshEnabled.()Z";
				try {
					// JNI booleans come back already converted to a C# bool, so there is no
					// reference to free.
					var __rm = _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/method[@name='setAutorefreshEnabled' and count(parameter)=1 and parameter[1][@type='boolean']]"
			[Register ("setAutorefreshEnabled", "(Z)V", "")]
			set {
				const string __id = "setAutorefreshEnabled.(Z)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (value);
					_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		public unsafe global::MoPub.MobileAds.MoPubView.IBannerAdListener BannerAdListener {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/method[@name='getBannerAdListener' and count(parameter)=0]"
			[Register ("getBannerAdListener", "()Lcom/mopub/mobileads/MoPubView$BannerAdListener;", "")]
			get {
				const string __id = "getBannerAdListener.()Lcom/mopub/mobileads/MoPubView$BannerAdListener;";
				try {
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					// The listener comes back as the interface type. A listener written in Java is
					// wrapped in the IBannerAdListenerInvoker named in the interface's Register
					// attribute, and a managed one is returned as its existing wrapper.
					return global::Java.Lang.Object.GetObject<global::MoPub.MobileAds.MoPubView.IBannerAdListener> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/method[@name='setBannerAdListener' and count(parameter)=1 and parameter[1][@type='com.mopub.mobileads.MoPubView.BannerAdListener']]"
			[Register ("setBannerAdListener", "(Lcom/mopub/mobileads/MoPubView$BannerAdListener;)V", "")]
			set {
				const string __id = "setBannerAdListener.(Lcom/mopub/mobileads/MoPubView$BannerAdListener;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// Assigning null clears the listener on the Java side. A non-null value must
					// derive from Java.Lang.Object, or this cast throws InvalidCastException
					// before Java is called.
					__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				} finally {
					// Keeps the listener wrapper alive until setBannerAdListener returns. After
					// that, only the Java view's own reference keeps the Java listener object
					// alive.
					global::System.GC.KeepAlive (value);
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/method[@name='destroy' and count(parameter)=0]"
		[Register ("destroy", "()V", "")]
		public unsafe void Destroy ()
		{
			const string __id = "destroy.()V";
			try {
				// Destroy passes no arguments, so there is nothing to free afterwards.
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubView']/method[@name='loadAd' and count(parameter)=1 and parameter[1][@type='com.mopub.mobileads.MoPubView.MoPubAdSize']]"
		[Register ("loadAd", "(Lcom/mopub/mobileads/MoPubView$MoPubAdSize;)V", "")]
		public unsafe void LoadAd (global::MoPub.MobileAds.MoPubView.MoPubAdSize moPubAdSize)
		{
			const string __id = "loadAd.(Lcom/mopub/mobileads/MoPubView$MoPubAdSize;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// MoPubAdSize values are Java enum wrappers, such as MoPubAdSize.MatchView, and
				// their handle goes straight to Java. Null is passed through as a null reference.
				__args [0] = new JniArgumentValue ((moPubAdSize == null) ? IntPtr.Zero : ((global::Java.Lang.Object) moPubAdSize).Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the size wrapper alive for the whole loadAd call, for the same reason as
				// the constructor's context.
				global::System.GC.KeepAlive (moPubAdSize);
			}
		}
	}
}
