/*
 * Record or Play. Record is 0 and so the enum default, although the ConnectionData constructor
 * sets Play.
 */
namespace UiPath.Terminal.Enums
{
    public enum ConnectionMode
    {
        Record,
        Play
    }
}
