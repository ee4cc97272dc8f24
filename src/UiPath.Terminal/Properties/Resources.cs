/*
 * Exposes the UiPath_Terminal resources under the name Resources without adding any members.
 */
namespace UiPath.Terminal.Properties
{
    public class Resources: UiPath_Terminal
    {
       
    }
}
