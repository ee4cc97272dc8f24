/*
 * Names two metadata type tags, Credential and Asset, as const strings.
 */
namespace UiPath.Shared.Activities.Business
{
    internal static class SharedMetadataInfoTypes
    {
        public const string Credential = "Credential";
        public const string Asset = "Asset";
    }
}
