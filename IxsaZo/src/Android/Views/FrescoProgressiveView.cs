/*
 * A Fresco SimpleDraweeView that adds one step after each layout pass: it measures itself again
 * with its laid-out width and height. Every constructor only forwards to the base view, including
 * the JNI handle constructor used to wrap an existing Java object.
 */
using System;
using IxsaZo.Annotations;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Com.Facebook.Drawee.Backends.Pipeline;
using Com.Facebook.Drawee.Controller;
using Com.Facebook.Drawee.Drawable;
using Com.Facebook.Drawee.Generic;
using Com.Facebook.Drawee.Interfaces;
using Com.Facebook.Drawee.View;
using Com.Facebook.Imagepipeline.Request;
using Android.Media;
using Android.Net;
using IxsaZo.Logging;
using BitmapDrawable = Android.Graphics.Drawables.BitmapDrawable;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.FrescoProgressiveView")]
    [UsedImplicitly]
    public class FrescoProgressiveView : SimpleDraweeView
	{		
        protected FrescoProgressiveView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FrescoProgressiveView(Context context) : base(context)
        {
        }

		public FrescoProgressiveView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrescoProgressiveView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public FrescoProgressiveView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public FrescoProgressiveView(Context context, GenericDraweeHierarchy hierarchy) : base(context, hierarchy)
        {
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout(changed, left, top, right, bottom);
			// Width and height are passed as raw pixel counts rather than values built with
			// MeasureSpec.MakeMeasureSpec. With no mode bits set they read as UNSPECIFIED specs of
			// that size, so a 300 px wide frame gives UNSPECIFIED with 300.
			base.Measure(right - left, bottom - top);
		}
	}
}
