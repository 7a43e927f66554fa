using System;

namespace IxsaZo.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default is Itself: only the marked entity counts as used, not its members.
        /// </summary>
        Default = Itself,

        /// <summary>
        /// Only the entity marked with the attribute is considered used.
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Members of the entity marked with the attribute are considered used.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Entity marked with attribute and all its members considered used.
        /// </summary>
        WithMembers = Itself | Members
    }
}
