/*
 * Network protocol choice, with TELNET as 0 and the default.
 */
namespace UiPath.Terminal.Enums
{
    public enum TTermCommunicationType
    {
        TELNET,
        SSH,
        HPVT
    }
}
