/*
 * Exposes the UiPath_Terminal_Activities_Design resource members under the name Resources.
 */
namespace UiPath.Terminal.Activities.Design.Properties
{
    internal class Resources : UiPath.Terminal.Activities.Design.Properties.UiPath_Terminal_Activities_Design
    {
    }
}
