/*
 * Constructing UiPathTerminal always throws, directing callers from the deprecated provider to its
 * replacement.
 */
using System;
using UiPath.Terminal.Helpers;

namespace UiPath.Terminal
{
    public class UiPathTerminal
    {
        public UiPathTerminal()
        {
            throw new NotImplementedException($"The {Properties.UiPath_Terminal.UiPathInternalProvider} provider is now deprecated. Use {Properties.UiPath_Terminal.UiPathNewProvider}");
        }
    }
}
