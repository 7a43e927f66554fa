/*
 * Push notification contract: a write-only named user id, device tags and grouped user tags that
 * can be added, removed or toggled, registration updates, installed-app checks, and custom or
 * purchase events.
 */
namespace IxsaZo.Support
{
    public interface IPushNotificationAdapter
    {
        string NamedUserIdentifier { set; }

        void AddTag(string tag);
        void RemoveTag(string tag);
        void ToggleTag(string tag, bool on);
        void AddUserTag(string tag, string tagGroup);
        void RemoveUserTag(string tag, string tagGroup);
        void ToggleTag(string tag, string tagGroup, bool on);
        void UpdateUserTags();
        void UpdateRegistration();
        bool IsAppInstalled(string networkKey);

        void SendCustomEvent(string eventName);
        void SendPurchasedEvent(string description, float value);
    }
}
