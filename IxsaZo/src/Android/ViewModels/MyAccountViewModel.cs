/*
 * Keeps a display name and premium flag for the signed-in member, reading the member through an
 * injected provider and recomputing both whenever the provider raises its change event. The nested
 * DataProvider connects that event to the application's MemberSession property, so replacing the
 * session refreshes the view model. Call Dispose to detach the view model from the provider.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxsaZo.Annotations;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Support;

namespace IxsaZo.Android.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged for both Name and IsPremium on every member change, even when the
    /// values are the same.
    /// </summary>
    public class MyAccountViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IDataProvider dataProvider;

        public MyAccountViewModel(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
            // Subscribes first and then fills the properties at once, so Name and IsPremium hold
            // values from construction onward rather than only after the first event.
            this.dataProvider.OnMemberChanged += UpdateMemberProperties;
            UpdateMemberProperties();
        }

        public bool IsPremium { get; private set; }

        public string Name { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            // Removes the handler so the provider's event no longer holds a reference to this view
            // model.
            dataProvider.OnMemberChanged -= UpdateMemberProperties;
        }

        private void UpdateMemberProperties()
        {
            var member = dataProvider.Member;
            if (member != null)
            {
                Name = BuildMemberName(member);
                IsPremium = member.PremiumIsActive();
            }
            else
            {
                Name = null;
            }
            
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(IsPremium));
        }

        private static string BuildMemberName(Member member)
        {
            // Uses the email when either name part is null or empty. For example, FirstName "Ana"
            // with an empty LastName gives the email, not "Ana ".
            return member.FirstName.IsNullOrEmpty() || member.LastName.IsNullOrEmpty() ?
                       member.Email : $"{member.FirstName} {member.LastName}";
        }

        /// <summary>
        /// Default provider that reads the member from the application's current session.
        /// </summary>
        public class DataProvider : IDataProvider
        {
            private readonly IxsaZoApplication app;

            public DataProvider(IxsaZoApplication app)
            {
                this.app = app;
                app.PropertyChanged += OnAppPropertyChanged;
            }

            public event Action OnMemberChanged;

            /// <summary>
            /// Null when there is no session or the session has no member.
            /// </summary>
            public Member Member => app.MemberSession?.Member;

            private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    // Only changes to MemberSession are forwarded. Other application property
                    // changes are ignored.
                    case nameof(IxsaZoApplication.MemberSession):
                        OnMemberChanged?.Invoke();
                        break;
                }
            }
        }

        public interface IDataProvider
        {
            event Action OnMemberChanged;
            Member Member { get; }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is passed.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
