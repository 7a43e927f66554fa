/*
 * Wraps the Urban Airship SDK behind IPushNotificationAdapter: it sets the named user, collects
 * device tags and named-user group tags, checks whether sibling network apps are installed, and
 * tracks analytics events. Tag adds and removes go into editors that are created on first use and
 * kept in fields. Nothing is sent until UpdateRegistration or UpdateUserTags calls Apply, so a run
 * of tag changes must end with one of those calls. Each SDK member reads UAirship.Shared() when it
 * runs, while IsAppInstalled uses only the package manager given to the constructor.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.OS;
using IxsaZo.Support;
using UrbanAirship;
using UrbanAirship.Analytics;
using Android.Content.PM;
using UrbanAirship.Push;
using Java.Lang;
using IxsaZo.Logging;
using IxsaZo.Annotations;
using Exception = System.Exception;

namespace IxsaZo.Android.Support
{
    public class PushNotificationAdapter : IPushNotificationAdapter
    {
        /// <summary>
        /// Network keys that IsAppInstalled accepts, each mapped to the package it looks up. The
        /// default comparer is case-sensitive, so "DI" is not found and throws.
        /// </summary>
        private static readonly Dictionary<string, string> NetworkPackages = new Dictionary<string, string>
                                                                            {
                                                                                {"classicalradio", "com.ixsazo.cr"},
                                                                                {"di", "com.ixsazo.di"},
                                                                                {"jazzradio", "com.ixsazo.jr"},
                                                                                {"radiotunes", "com.ixsazo.rt"},
                                                                                {"rockradio", "com.ixsazo.rr"},
                                                                            };

        private readonly Logger logger = LogManager.GetLogger("PushNotificationAdapter");

        private readonly PackageManager packageManager;
        /// <summary>
        /// Both editors start null and are filled by the properties below. After that the same
        /// object is reused across Apply calls.
        /// </summary>
        private TagEditor tagEditor;
        private TagGroupsEditor userTagGroupsEditor;

        /// <summary>
        /// The package manager is used only by IsAppInstalled. Nothing else in the adapter depends
        /// on it.
        /// </summary>
        public PushNotificationAdapter(PackageManager packageManager)
        {
            this.packageManager = packageManager;
        }

        public string NamedUserIdentifier
        {
            get
            {
                // Reads the shared Urban Airship instance on every call, so takeoff must have
                // happened first.
                return UAirship.Shared().NamedUser.Id;
            }

            set
            {
                // Logs the old value, read before the assignment.
                logger.Debug($"Setting {NamedUserIdentifier} to '{value}'");
                UAirship.Shared().NamedUser.Id = value;
            }
        }

        /// <summary>
        /// One editor is reused for every change until Apply, so edits batch into a single update.
        /// </summary>
        private TagEditor TagEditor => tagEditor ?? (tagEditor = UAirship.Shared().PushManager.EditTags());

        /// <summary>
        /// Works the same way as TagEditor, but for named-user tag groups. Its pending changes are
        /// sent only by UpdateUserTags.
        /// </summary>
        private TagGroupsEditor UserTagGroupsEditor => userTagGroupsEditor ?? (userTagGroupsEditor = UAirship.Shared().NamedUser.EditTagGroups());

        public void AddTag(string tag)
        {
            logger.Debug("Adding tag '{0}'", tag);
            TagEditor.AddTag(tag);
        }

        public void RemoveTag(string tag)
        {
            logger.Debug("Removing tag '{0}'", tag);
            TagEditor.RemoveTag(tag);
        }

        /// <summary>
        /// Only queues the change in the device tag editor. UpdateRegistration must run before it
        /// reaches the server.
        /// </summary>
        public void ToggleTag(string tag, bool nowOn)
        {
            if (nowOn)
                AddTag(tag);
            else
                RemoveTag(tag);
        }

        public void AddUserTag(string tag, string tagGroup)
        {
            logger.Debug("Adding user tag '{0}' in group '{1}'", tag, tagGroup);
            // The editor takes the group first and the tag second, which is the reverse of this
            // method's parameter order.
            UserTagGroupsEditor.AddTag(tagGroup, tag);
        }

        public void RemoveUserTag(string tag, string tagGroup)
        {
            logger.Debug("Removing user tag '{0}' in group '{1}'", tag, tagGroup);
            UserTagGroupsEditor.RemoveTag(tagGroup, tag);
        }

        /// <summary>
        /// This overload edits named-user group tags, not device tags. Its changes are sent by
        /// UpdateUserTags, not UpdateRegistration.
        /// </summary>
        public void ToggleTag(string tag, string tagGroup, bool nowOn)
        {
            if (nowOn)
                AddUserTag(tag, tagGroup);
            else
                RemoveUserTag(tag, tagGroup);
        }

        public void UpdateRegistration()
        {
            logger.Debug("Saving tags");
            // Pending tag adds and removes are sent only here. The editor is kept afterwards and
            // reused.
            TagEditor.Apply();
        }

        public void UpdateUserTags()
        {
            logger.Debug("Saving user grouped tags");
            UserTagGroupsEditor.Apply();
        }

        public bool IsAppInstalled(string networkKey)
        {
            logger.Debug("Checking if app for network key '{0}' is installed...", networkKey);

            string package;
            // Only the five known network keys are accepted. Any other key throws, and a null key
            // throws from TryGetValue.
            if (!NetworkPackages.TryGetValue(networkKey, out package))
                throw new ArgumentException(
                    $"{nameof(IsAppInstalled)}: unknown value '{networkKey}' for parameter {nameof(networkKey)}");

            try
            {
                // Only the exception matters, and the flag value does not change the result.
                packageManager.GetPackageInfo(package, PackageInfoFlags.Activities);
                logger.Debug("App for network key '{0}' (package '{1}') is installed", networkKey, package);
                // Reaching this line means GetPackageInfo did not throw, so the package was found.
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
              logger.Debug("App for network key '{0}' (package '{1}') is NOT installed", networkKey, package);
              return false;
            }
        }

        public void SendCustomEvent(string eventName)
        {
            // eventName must meet Urban Airship's event name rules, or the event is not created.
            new CustomEvent.Builder(eventName).Create().Track();
        }

        /// <summary>
        /// Builds a purchased retail event with the given description and value and tracks it at
        /// once. Unlike tag edits, it has no separate apply step.
        /// </summary>
        public void SendPurchasedEvent(string description, float value)
        {
            RetailEventTemplate.NewPurchasedTemplate().SetDescription(description).SetValue(value).CreateEvent().Track();
        }
    }
}
