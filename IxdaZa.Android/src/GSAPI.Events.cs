/*
 * Exposes three .NET events on GSAPI that share one Java-side socialize listener, and wraps a Java
 * enum of login behaviors. Each event's add and remove accessors go through EventHelper with the
 * shared weak_implementor___SetSocializeEventListener reference. When no live implementor is held,
 * adding a handler builds one with __CreateIGSSocializeEventListenerImplementor and assigns it to
 * SocializeEventListener; otherwise the delegate is attached to the existing implementor. Removal
 * detaches the delegate and clears SocializeEventListener once __IsEmpty reports no handlers left.
 * The nested LoginBehavior class reads enum constants and calls valueOf and values over JNI,
 * caching field and method IDs in static fields after the first lookup.
 */
namespace IxdaZa.Android {
	using System;
	using global::Android.Runtime;
	using Java.Interop;
	
	public partial class GSAPI : global::Java.Lang.Object {

		/// <summary>
		/// All three events use the same weak implementor reference, so subscribing to
		/// SocializeLogin after SocializeConnectionRemoved reuses one listener instead of
		/// installing a second.
		/// </summary>
		public event EventHandler<global::IxdaZa.Android.Event.GSSocializeConnectionRemovedEventArgs> SocializeConnectionRemoved {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSSocializeEventListener, global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor> (
						ref weak_implementor___SetSocializeEventListener,
						__CreateIGSSocializeEventListenerImplementor,
						(v) => SocializeEventListener = v,
						(h) => h.SocializeConnectionRemovedHandler += value);
			}
			// The unset lambda ignores its argument and assigns null, which detaches the Java
			// listener only after handlers of all three kinds are gone.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSSocializeEventListener, global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor>(
						ref weak_implementor___SetSocializeEventListener,
						global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor.__IsEmpty,
						(v) => SocializeEventListener = null,
						(h) => h.SocializeConnectionRemovedHandler -= value);
			}
		}

		public event EventHandler<global::IxdaZa.Android.Event.GSSocializeLoginEventArgs> SocializeLogin {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSSocializeEventListener, global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor> (
						ref weak_implementor___SetSocializeEventListener,
						__CreateIGSSocializeEventListenerImplementor,
						(v) => SocializeEventListener = v,
						(h) => h.SocializeLoginHandler += value);
			}
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSSocializeEventListener, global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor>(
						ref weak_implementor___SetSocializeEventListener,
						global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor.__IsEmpty,
						(v) => SocializeEventListener = null,
						(h) => h.SocializeLoginHandler -= value);
			}
		}

		public event EventHandler<global::IxdaZa.Android.Event.GSSocializeLogoutEventArgs> SocializeLogout {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSSocializeEventListener, global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor> (
						ref weak_implementor___SetSocializeEventListener,
						__CreateIGSSocializeEventListenerImplementor,
						(v) => SocializeEventListener = v,
						(h) => h.SocializeLogoutHandler += value);
			}
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSSocializeEventListener, global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor>(
						ref weak_implementor___SetSocializeEventListener,
						global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor.__IsEmpty,
						(v) => SocializeEventListener = null,
						(h) => h.SocializeLogoutHandler -= value);
			}
		}

		/// <summary>
		/// Factory handed to EventHelper; it runs only when the weak reference holds no live
		/// implementor.
		/// </summary>
		global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor __CreateIGSSocializeEventListenerImplementor ()
		{
			return new global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor (this);
		}

		[global::Android.Runtime.RegisterAttribute ("com/lanribex/socialize/android/GSAPI$LoginBehavior", DoNotGenerateAcw=true)]
		public sealed class LoginBehavior : global::Java.Lang.Enum {

			/// <summary>
			/// Zero means the JNI field ID has not been looked up yet; after the first read it is
			/// reused.
			/// </summary>
			static IntPtr BROWSER_jfieldId;
			[Register ("BROWSER")]
			public static global::IxdaZa.Android.GSAPI.LoginBehavior Browser {
				get {
					if (BROWSER_jfieldId == IntPtr.Zero)
						BROWSER_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "BROWSER", "Lcom/lanribex/socialize/android/GSAPI$LoginBehavior;");
					// The field ID is cached, but the enum object itself is fetched again on every
					// get.
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, BROWSER_jfieldId);
					// TransferLocalRef hands the local reference to the wrapper, so no
					// DeleteLocalRef is needed here.
					return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI.LoginBehavior> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr WEBVIEW_DIALOG_jfieldId;
			[Register ("WEBVIEW_DIALOG")]
			public static global::IxdaZa.Android.GSAPI.LoginBehavior WebviewDialog {
				get {
					if (WEBVIEW_DIALOG_jfieldId == IntPtr.Zero)
						WEBVIEW_DIALOG_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "WEBVIEW_DIALOG", "Lcom/lanribex/socialize/android/GSAPI$LoginBehavior;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, WEBVIEW_DIALOG_jfieldId);
					return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI.LoginBehavior> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Filled by FindClass on the first access to class_ref and passed by ref so later
			/// accesses reuse it.
			/// </summary>
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/lanribex/socialize/android/GSAPI$LoginBehavior", ref java_class_handle);
				}
			}

			/// <summary>
			/// Lets the Java.Lang.Object base resolve members against this Java class rather than a
			/// subclass.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (LoginBehavior); }
			}

			/// <summary>
			/// Used by GetObject to wrap an existing Java handle under the given ownership.
			/// </summary>
			internal LoginBehavior (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			static IntPtr id_valueOf_Ljava_lang_String_;
			[Register ("valueOf", "(Ljava/lang/String;)Lcom/lanribex/socialize/android/GSAPI$LoginBehavior;", "")]
			public static unsafe global::IxdaZa.Android.GSAPI.LoginBehavior ValueOf (string p0)
			{
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/lanribex/socialize/android/GSAPI$LoginBehavior;");
				// NewString creates a local reference that the finally block deletes, even if the
				// JNI call throws.
				IntPtr native_p0 = JNIEnv.NewString (p0);
				try {
				// One stack-allocated argument slot for the single string parameter; this is why
				// the method is unsafe.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				var __rm = JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args);
				return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI.LoginBehavior> (__rm, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_p0);
				}
			}

			static IntPtr id_values;
			[Register ("values", "()[Lcom/lanribex/socialize/android/GSAPI$LoginBehavior;", "")]
			public static global::IxdaZa.Android.GSAPI.LoginBehavior[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/lanribex/socialize/android/GSAPI$LoginBehavior;");
				// GetArray takes ownership of the returned Java array's local reference and
				// converts it to a .NET array of LoginBehavior wrappers.
				return (global::IxdaZa.Android.GSAPI.LoginBehavior[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::IxdaZa.Android.GSAPI.LoginBehavior));
			}

		}
	}
}
