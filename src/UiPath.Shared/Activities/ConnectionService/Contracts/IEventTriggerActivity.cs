/*
 * Describes an event trigger through three read-only strings (operation, object name, filter
 * expression) and four settable InArgument strings for the event connector, the event, its object
 * type and its object id.
 */
using System.Activities;

namespace UiPath.Shared.Activities.ConnectionService.Contracts
{
    public interface IEventTriggerActivity
    {
        string Operation { get; }
        string ObjectName { get; }
        string FilterExpression { get; }

        InArgument<string> UiPathEventConnector { get; set; }
        InArgument<string> UiPathEvent { get; set; }
        InArgument<string> UiPathEventObjectType { get; set; }
        InArgument<string> UiPathEventObjectId { get; set; }
    }
}
