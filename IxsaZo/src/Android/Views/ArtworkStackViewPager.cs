/*
 * ViewPager subclass that changes only touch handling: it catches and logs an
 * IndexOutOfBoundsException thrown by the base OnTouchEvent.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using Java.Lang;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.ArtworkStackViewPager"), UsedImplicitly]
    public class ArtworkStackViewPager : ViewPager
    {
        private readonly Logger logger = LogManager.GetLogger("ArtworkStackViewPager");

        protected ArtworkStackViewPager(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public ArtworkStackViewPager(Context context)
            : base(context)
        {
        }

        public ArtworkStackViewPager(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                // When that exception is caught, the method returns true, so the event counts as
                // consumed instead of the exception propagating out of touch dispatch.
                return base.OnTouchEvent(e);
            }
            catch (IndexOutOfBoundsException exception)
            {
                logger.WarnException("Dirty hack alert: swallowing IndexOutOfBoundsException", exception);
                return true;
            }
        }
    }
}
