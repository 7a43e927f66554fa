/*
 * Raises Click when the span is tapped, passing the tapped view as sender and null event args.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Text.Style;

namespace IxsaZo.Android.Support
{
    public class LinkClickSpan : ClickableSpan
    {
        public event EventHandler Click; 

        public override void OnClick(global::Android.Views.View clickable)
        {
            Click?.Invoke(clickable, null);
        }
    }
}
