/*
 * VT terminal models, each tagged with a LocalizedDescription key string.
 */
namespace UiPath.Terminal.Enums
{
    /// <summary>
    /// Plain models take 0 to 7, and each W variant takes the same number plus 10 (VT220 is 3,
    /// VT220w is 13). 8 and 9 have no names, so casting either of them gives a value that matches
    /// no member.
    /// </summary>
    public enum TTVtTermId
    {
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT100")]
        VT100 = 0,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT101")]
        VT101 = 1,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT102")]
        VT102 = 2,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT220")]
        VT220 = 3,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT240")]
        VT240 = 4,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT320")]
        VT320 = 5,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT340")]
        VT340 = 6,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT420")]
        VT420 = 7,

        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT100W")]
        VT100W = 10,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT101W")]
        VT101W = 11,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT102W")]
        VT102W = 12,
        /// <summary>
        /// The identifier is spelled VT220w with a lowercase w, while its description key ends in
        /// an uppercase W; code has to use the identifier exactly as spelled.
        /// </summary>
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT220W")]
        VT220w = 13,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT240W")]
        VT240W = 14,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT320W")]
        VT320W = 15,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT340W")]
        VT340W = 16,
        [UiPath.Terminal.Localization.LocalizedDescription("TerminalModeVT420W")]
        VT420W = 17
    }
}
