using System;

namespace IxsaZo.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly and should not be reported as unused.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        // Elements with attributes matching flags of this enum will not be reported as unused:
        // - applied to a type: all type members are used
        // - applied to a method: the method is used; parameters and type parameters are not checked
        // - applied to a field, property or event: the value is used
        // Element defining implict use may consider some other element as used depending on the defining element target(s)
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// The symbol or something defined in the symbol is used.
        /// - applied to a field: field value is accessed by code
        /// - applied to a property: property getter or setter is accessed by code
        /// - applied to an event: subscribe or unsubscribe methods are invoked by code
        /// </summary>
        Access = 1,

        /// <summary>
        /// The symbol is used (implicitly assigned) by an engine code.
        /// - applied to a field: field is assigned
        /// - applied to a property: property setter is accessed (getter is not checked)
        /// - applied to an event: is not checked (behaves as Default; that is, not flagged unless there are no explicit or implicit event handlers subscribed or unsubscribed and no code is found to invoke the event)
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Instances of the type are created implicitly through a constructor with a fixed signature.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Instances of the type are created implicitly, without a fixed constructor signature.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
