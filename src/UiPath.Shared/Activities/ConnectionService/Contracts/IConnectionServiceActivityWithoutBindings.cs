/*
 * The account name and UseConnectionService are plain settable values, ConnectionId is an
 * InArgument evaluated at run time, and Connector is read-only.
 */
using System.Activities;

namespace UiPath.Shared.Activities.ConnectionService.Contracts
{
    public interface IConnectionServiceActivityWithoutBindings
    {
        string ConnectionAccountName { get; set; }
        InArgument<string> ConnectionId { get; set; }
        string Connector { get; }
        bool UseConnectionService { get; set; }
    }
}
