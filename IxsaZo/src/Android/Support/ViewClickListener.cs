/*
 * Adapts a C# Action to Android's Java click-listener interface and runs it on every click.
 */
using System;
using Android.Views;

namespace IxsaZo.Android.Support
{
    public class ViewClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action clickHandler;

        public ViewClickListener(Action clickHandler)
        {
            this.clickHandler = clickHandler;
        }

        public void OnClick(View v)
        {
            clickHandler();
        }
    }
}
