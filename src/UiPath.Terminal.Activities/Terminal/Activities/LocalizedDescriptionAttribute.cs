/*
 * Description attribute for classes and properties that treats its constructor argument as a
 * resource key.
 */
using System;
using System.ComponentModel;
using System.Text;
using Properties = UiPath.Terminal.Activities.Properties;

namespace UiPath.Terminal.Activities
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string displayName) : base(displayName) { }

        /// <summary>
        /// The key is looked up on every read, and the raw key is returned when no resource
        /// matches.
        /// </summary>
        public override string Description => Properties.UiPath_Terminal_Activities.ResourceManager
            .GetString(DescriptionValue) ?? DescriptionValue;
    }
}
