/*
 * Four connection lifecycle states, with Connecting (0) as the default value.
 */
namespace UiPath.Terminal.Enums
{
    public enum ConnectionStatus
    {
        Connecting,
        Connected,
        Disconnecting,
        Disconnected
    }
}
