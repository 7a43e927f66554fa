/*
 * Carries a property-change notification plus a FromUser flag telling handlers whether the user
 * caused the change.
 */
using System;
using System.ComponentModel;

namespace IxsaZo.ViewModels {
    public class PlayerViewModelPropertyChangedEventArgs : PropertyChangedEventArgs {
        public PlayerViewModelPropertyChangedEventArgs(String propertyName, Boolean fromUser) : base(propertyName) {
            FromUser = fromUser;
        }
        
        public Boolean FromUser { get; }
    }
}
