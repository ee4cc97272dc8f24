/*
 * Exposes read-only strings that link an activity's resource key to a parent resource key, along
 * with a bindings version and an object name.
 */
namespace UiPath.Shared.Activities.ConnectionService.Contracts
{
    internal interface IDependentResourceBindingActivity
    {
        string ParentResourceKey { get; }
        string ResourceKey { get; }
        string BindingsVersion { get; }
        string ObjectName { get; }
    }
}
