/*
 * Display name attribute for classes and properties whose text comes from the assembly resources,
 * keyed by the constructor argument.
 */
using System;
using System.ComponentModel;
using Properties = UiPath.Terminal.Activities.Properties;

namespace UiPath.Terminal.Activities
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        #region Constructors

        public LocalizedDisplayNameAttribute(string displayName) : base(displayName) { }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Resolved on each read, so the current UI culture applies; an unknown key comes back
        /// unchanged. Extensions.DisplayName reads this value.
        /// </summary>
        public override string DisplayName => Properties.UiPath_Terminal_Activities.ResourceManager.GetString(DisplayNameValue) ?? DisplayNameValue;

        #endregion Public Properties
    }
}
