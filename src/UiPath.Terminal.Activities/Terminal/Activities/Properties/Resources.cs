/*
 * Empty subclass that exposes the generated resource class under the name Resources.
 */
namespace UiPath.Terminal.Activities.Properties
{
    internal class Resources : UiPath_Terminal_Activities
    {
    }
}
