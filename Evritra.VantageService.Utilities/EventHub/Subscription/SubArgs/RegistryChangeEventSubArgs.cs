/*
 * Holds registry change subscriptions and decides whether a registry change event concerns a
 * subscribed key or value. The KeyPath setter normalizes subscription paths to backslash-separated
 * segments. IsSameKey compares an event key with a subscription key case-insensitively and treats
 * hive abbreviations and full hive names as equal. ShouldHandleEvent returns true on the first
 * same-key subscription that either names no value or names the event's value. AddOrUpdate and
 * TryRemove merge and delete subscriptions by friendly name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public class RegistryChangeSubscription
    {
        private string _keyPath;

        public string FriendlyName { get; set; }

        public string KeyPath {
            get => _keyPath;
            // Null becomes empty, '|' and '/' become backslashes, and empty segments are dropped;
            // e.g. "HKLM//Software|Foo\" becomes "HKLM\Software\Foo".
            set => _keyPath = string.Join("\\", (value ?? string.Empty).Replace('|', '\\').Replace('/', '\\')
                .Split(new[] { '\\' }).Where(item => item != string.Empty));
        }

        public string ValueName { get; set; }
        public bool Is32BitView { get; set; }

        /// <summary>
        /// KeyPath is assigned through the normalizing setter, so an already-normalized path stays
        /// unchanged.
        /// </summary>
        public bool TryUpdate(RegistryChangeSubscription another)
        {
            if (FriendlyName != another.FriendlyName) return false;
            KeyPath = another.KeyPath;
            ValueName = another.ValueName;
            Is32BitView = another.Is32BitView;
            return true;
        }
    }

    public class RegistryChangeEventSubArgs : Serialization<RegistryChangeEventSubArgs>, IEventSubArgs
    {
        /// <summary>
        /// Abbreviations and full names both map to the full hive name, so "HKU", "HKUS" and
        /// "HKEY_USERS" all compare as HKEY_USERS. The lookup is case-sensitive, so these uppercase
        /// keys rely on IsSameKey upper-casing segments first.
        /// </summary>
        private static readonly Dictionary<string, string> RegistryKeyShortMaps = new Dictionary<string, string>
        {
            {"HKCR", "HKEY_CLASSES_ROOT"},
            {"HKCU", "HKEY_CURRENT_USER"},
            {"HKLM", "HKEY_LOCAL_MACHINE"},
            {"HKUS", "HKEY_USERS"},
            {"HKU", "HKEY_USERS"},
            {"HKCC", "HKEY_CURRENT_CONFIG"},
            { "HKEY_CLASSES_ROOT", "HKEY_CLASSES_ROOT" },
            { "HKEY_CURRENT_USER", "HKEY_CURRENT_USER" },
            { "HKEY_LOCAL_MACHINE", "HKEY_LOCAL_MACHINE" },
            { "HKEY_USERS", "HKEY_USERS" },
            { "HKEY_CURRENT_CONFIG", "HKEY_CURRENT_CONFIG" },
        };

        public RegistryChangeSubscription[] Keys { get; set; }

        /// <summary>
        /// Exceptions, such as from a null event ValueName when the subscription names a value, are
        /// logged at debug level and give false.
        /// </summary>
        public bool ShouldHandleEvent(Event e)
        {
            try
            {
                if (!$"{KnownEvents.RegistryChangeEvent}".Equals(e?.Name))
                {
                    return false;
                }

                if (e?.EventArgs == null)
                {
                    return false;
                }

                var args = Serialization<RegistryChangeEventArgs>.FromJson(e.EventArgs);
                if (args == null)
                {
                    return false;
                }

                foreach (var key in Keys)
                {
                    if (!IsSameKey(args, key)) continue;
                    // An empty ValueName subscribes to every value change under the key.
                    if (string.IsNullOrEmpty(key.ValueName)) return true;
                    // Value names are compared with ordinal, case-sensitive equality, unlike the
                    // key path.
                    if (args.ValueName.Equals(key.ValueName)) return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Debug(ex.Message);
            }

            return false;
        }

        public void AddOrUpdate(IEventSubArgs another)
        {
            if (!(another is RegistryChangeEventSubArgs newArgs)) return;

            var originalKeys = Keys.ToList();
            foreach (var key in newArgs.Keys)
            {
                if (!originalKeys.Any(originalKey => originalKey.TryUpdate(key)))
                {
                    originalKeys.Add(key);
                }
            }

            Keys = originalKeys.ToArray();
        }

        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is RegistryChangeEventSubArgs newArgs)) return false;

            var originalKeys = Keys.ToList();
            var deleteCount = 0;
            foreach (var key in newArgs.Keys)
            {
                deleteCount += originalKeys.RemoveAll(variable => key.FriendlyName == variable.FriendlyName);
            }

            Keys = originalKeys.ToArray();
            return deleteCount > 0;
        }

        /// <summary>
        /// The event path is split as given, without the setter's normalization, so a doubled
        /// backslash there adds an empty segment and makes the lengths differ. For example, the
        /// event path "hkey_local_machine\Software\X" and the subscription path "HKLM\software\x"
        /// both upper-case to three segments, both hives map to HKEY_LOCAL_MACHINE, and the
        /// remaining segments are equal, so the result is true. A mismatch in the 32-bit view flag
        /// fails first.
        /// </summary>
        private static bool IsSameKey(RegistryChangeEventArgs registryChangeEventArgs, RegistryChangeSubscription subscription)
        {
            if (subscription.Is32BitView != registryChangeEventArgs.Is32BitView) return false;
            var keys = registryChangeEventArgs.KeyPath.ToUpperInvariant().Split(new[] { '\\' });
            var subscriptionKeys = subscription.KeyPath.ToUpperInvariant().Split(new[] { '\\' });
            if (keys.Length != subscriptionKeys.Length) return false;

            if (!RegistryKeyShortMaps.TryGetValue(keys[0], out var hiveKey)) return false;
            if (!RegistryKeyShortMaps.TryGetValue(subscriptionKeys[0], out var subHiveKey)) return false;
            if (hiveKey != subHiveKey) return false;

            // Index 0 is skipped because the hives were already compared through the map.
            for (var i = 1; i < keys.Length; ++i)
            {
                if (keys[i] != subscriptionKeys[i]) return false;
            }

            return true;
        }
    }
}
