/*
 * Provides property-grid attributes whose category and display-name text are looked up in the
 * UiPath_Terminal resources, using the text passed to the constructor as the resource key and
 * falling back to the base attribute's behaviour when no resource matches.
 */
using System;
using System.ComponentModel;
using UiPath.Terminal.Properties;

namespace UiPath.Terminal.Localization
{
    // Ignore Spelling: Localized

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LocalizedCategoryAttribute : CategoryAttribute
    {
        public LocalizedCategoryAttribute(string category) : base(category) { }

        /// <summary>
        /// A null result from the resource manager means no resource has this key, so the base
        /// lookup decides the category text instead.
        /// </summary>
        protected override string GetLocalizedString(string value) =>
            UiPath_Terminal.ResourceManager.GetString(value) ?? base.GetLocalizedString(value);
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string displayName) :
            base(displayName) { }

        /// <summary>
        /// DisplayNameValue holds the key given to the constructor; if no resource matches, the
        /// base property's value is used.
        /// </summary>
        public override string DisplayName =>
            UiPath_Terminal.ResourceManager.GetString(DisplayNameValue) ?? base.DisplayName;
    }
}
