/*
 * Declares the project's resource class as an empty subclass of UiPath_Terminal_IbmRes.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using UiPath.Terminal;

namespace UiPath.Terminal.IBM.Properties
{
    internal class Resources : UiPath_Terminal_IbmRes
    {
    }
}
