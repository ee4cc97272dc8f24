/*
 * Holds const string keys for shared activity metadata, and each key's text is spelled exactly
 * like its field name.
 */
namespace UiPath.Shared.Activities.Business
{
    internal static class SharedMetadataInfoKeys
    {
        /// <summary>
        /// Const values are copied into compiled callers, so a changed value reaches a caller only
        /// after that caller is recompiled.
        /// </summary>
        public const string RealType = "RealType";
        public const string Include = "Include";
        public const string Exclude = "Exclude";
        public const string DependsOn = "DependsOn";
        public const string UIAutomationHost = "UIAutomationHost";
        public const string UIAutomationProvider = "UIAutomationProvider";
        public const string UIAutomationProcessNames = "UIAutomationProcessNames";
        public const string UIAutomationHostIdentifier = "UIAutomationHostIdentifier";
        public const string IsLinkedToActivityGenericTypeArgument = "IsLinkedToActivityGenericTypeArgument";
        public const string IsAutoFillTarget = "IsAutoFillTarget";
    }
}
