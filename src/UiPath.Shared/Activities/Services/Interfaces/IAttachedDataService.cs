/*
 * Attaches typed data to any reference-type target, optionally under a string key, and later reads
 * or removes it; every call returns a bool result.
 */
namespace UiPath.Shared.Activities.Services.Interfaces
{
    internal interface IAttachedDataService
    {
        bool SetAttachedData<TTarget, TData>(TTarget target, TData attachedData, string attachedDataKey = null) where TTarget : class;
        bool TryGetAttachedData<TTarget, TData>(TTarget target, out TData attachedData, string attachedDataKey = null) where TTarget : class;
        /// <summary>
        /// The type parameters here are ordered TData then TTarget, the reverse of the other
        /// methods, which matters whenever the type arguments are written out explicitly.
        /// </summary>
        bool TryRemoveAttachedData<TData, TTarget>(TTarget target) where TTarget : class;
        bool TryRemoveAttachedData<TTarget>(TTarget target, string attachedDataKey) where TTarget : class;
    }
}
