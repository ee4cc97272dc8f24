/*
 * Lets an activity expose a bindings key and a bindings version, both as read-only strings.
 */
namespace UiPath.Shared.Activities.ConnectionService.Contracts
{
    public interface IBindingsActivity
    {
        string BindingsKey { get; }
        string BindingsVersion { get; }
    }
}
