/*
 * Declares a sealed attribute carrying two settable flags, AllMembers and Conditional.
 */
using System;

namespace IxsaZo
{
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }
}
