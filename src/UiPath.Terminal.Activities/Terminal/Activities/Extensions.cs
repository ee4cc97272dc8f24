/*
 * Extension method that finds a type's designer display name, using the localized attribute before
 * a plain one.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace UiPath.Terminal.Activities
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the first LocalizedDisplayNameAttribute's resolved text if there is one, then
        /// the first DisplayNameAttribute's, and null if neither is present.
        /// </summary>
        public static string DisplayName(this Type activity)
        {
            var localizedDisplayName = TypeDescriptor.GetAttributes(activity)
                .OfType<LocalizedDisplayNameAttribute>();

            if (localizedDisplayName.Count() > 0)
                return localizedDisplayName.ElementAt(0).DisplayName;

            // LocalizedDisplayNameAttribute derives from DisplayNameAttribute, so the earlier
            // return is what gives the localized attribute priority.
            var displayName = TypeDescriptor.GetAttributes(activity)
                .OfType<DisplayNameAttribute>();

            if (displayName.Count() > 0)
                return displayName.ElementAt(0).DisplayName;

            else return null;
        }
    }
}
