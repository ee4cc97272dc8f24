/*
 * Profile, Address or LowLevel; Profile is 0 and the default.
 */
namespace UiPath.Terminal.Enums
{
    public enum ConnectionType
    {
        Profile,
        Address,
        LowLevel
    }
}
