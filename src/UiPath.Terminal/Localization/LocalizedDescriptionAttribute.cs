/*
 * A DescriptionAttribute whose text is looked up in the assembly's resources, with the constructor
 * argument as the key. When no resource exists for that key, the argument itself is the
 * description.
 */
using System;
using System.ComponentModel;

namespace UiPath.Terminal.Localization
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string displayName) : base(displayName)
        {
        }

        public override string Description
        {
            get
            {
                return Properties.UiPath_Terminal.ResourceManager.GetString(DescriptionValue) ?? base.Description;
            }
        }
    }
}
