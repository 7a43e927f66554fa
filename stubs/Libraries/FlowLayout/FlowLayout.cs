// Stand-in for Apmem's FlowLayout (Apmem): a plain view group with its layout parameters.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Apmem
{
    /// <summary>
    /// Adds no row-wrapping of children, which Apmem's FlowLayout exists to do.
    /// </summary>
    public class FlowLayout : ViewGroup
    {
        public FlowLayout(Context context) : base(context) { }
        public FlowLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p.Width, p.Height);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }
}
