/*
 * Tags a target with terminal metadata: the allowed connection type, the profile file extension
 * and whether attach is supported. It can be applied several times to the same target, and its
 * description is localized when read.
 */
using System;
using System.ComponentModel;

using UiPath.Terminal.Enums;
using UiPath.Terminal.Properties;

namespace UiPath.Terminal
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class TerminalInfoAttribute : DescriptionAttribute
    {
        public TerminalInfoAttribute(string description,
                                     AllowedConnectionType type,
                                     string profileFileExtension,
                                     bool attachSupported = false)
            : base(description)
        {
            AllowedType = type;
            ProfileFileExtension = profileFileExtension;
            AttachSupported = attachSupported;
        }

        public AllowedConnectionType AllowedType { get; set; }

        public string ProfileFileExtension { get; set; }

        public bool AttachSupported { get; set; }

        /// <summary>
        /// The description given to the constructor works as a resource key. If UiPath_Terminal has
        /// no entry for that key, the raw text is returned.
        /// </summary>
        public override string Description => UiPath_Terminal.ResourceManager.GetString(DescriptionValue) ?? base.Description;
    }
}
