/*
 * Category attribute for properties whose category text is a resource key, looked up in the
 * assembly's resource table.
 */
using System;
using System.ComponentModel;
using Properties = UiPath.Terminal.Activities.Properties;

namespace UiPath.Terminal.Activities
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LocalizedCategoryAttribute : CategoryAttribute
    {
        #region Constructors

        public LocalizedCategoryAttribute(string category) : base(category) { }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// CategoryAttribute calls this to translate the key. If there is no matching resource, it
        /// falls back to the base lookup for standard category names.
        /// </summary>
        protected override string GetLocalizedString(string value) => Properties.UiPath_Terminal_Activities.ResourceManager.GetString(value) ?? base.GetLocalizedString(value);

        #endregion Protected Methods
    }
}
