/*
 * Const names for a break bookmark and a continue bookmark.
 */
namespace UiPath.Shared.Activities.Models
{
    internal static class IteratorKeys
    {
        public const string BreakBookmark = "BreakBookmark";
        public const string ContinueBookmark = "ContinueBookmark";
    }
}
