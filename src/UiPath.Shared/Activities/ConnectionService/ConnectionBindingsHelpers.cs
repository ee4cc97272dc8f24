using System.Activities;
using System.Linq;

using UiPath.Shared.Activities.ConnectionService.Contracts;

namespace UiPath.Shared.Activities.ConnectionService
{
    /// <summary>
    /// Keys are plain dot-joined strings with no escaping, so a dot inside a display name or key
    /// reads as a separator.
    /// </summary>
    internal static class ConnectionBindingsHelpers
    {
        /// <summary>
        /// Null or empty parts are skipped, so ("Mail", null) gives "Mail", ("Mail", "x") gives
        /// "Mail.x", and two nulls give an empty string.
        /// </summary>
        public static string GenerateConnectionBindingsKeyForPublishing(string connectorType, string userBindingKey)
        {
            string[] bindingProperties = { connectorType, userBindingKey };

            return string.Join(
                ".",
                bindingProperties.Where(p => !string.IsNullOrEmpty(p))
                );
        }
        public static string GetActivityResourceKey<T>(T activity)
            where T : Activity, IConnectionServiceActivity
        {
            // Connection id comes first, then display name, e.g. "id.Name"; the runtime property
            // keys below put the binding key before the display name instead.
            return $"{activity.ConnectionId.GetArgumentLiteralValue()}.{activity.DisplayName}";
        }
        public static string GetActivityResourceKey<T>(T activity, string subKey)
            where T : Activity, IConnectionServiceActivity
        {
            // Same shape as above with subKey as a third segment, e.g. "id.Name.sub".
            return $"{activity.ConnectionId.GetArgumentLiteralValue()}.{activity.DisplayName}.{subKey}";
        }

        /// <summary>
        /// Returns Full Binding Key with appended identifier for the connection e.g. 'Connection.<bindingKey>'
        /// </summary>
        /// <param name="bindingKey"></param>
        /// <returns></returns>
        public static string GetRuntimeConnectionBindingKey(string bindingKey)
        {
            // A null bindingKey is not checked and yields just "Connection.".
            return $"Connection.{bindingKey}";
        }

        /// <summary>
        /// Returns Full Binding Key with appended identifier for the trigger e.g. 'EventTrigger.<bindingKey>'
        /// </summary>
        /// <param name="bindingKey"></param>
        /// <returns></returns>
        public static string GetRuntimeTriggerBindingKey(string bindingKey)
        {
            return $"EventTrigger.{bindingKey}";
        }

        /// <summary>
        /// Returns Full Binding Key with appended identifier for the activity e.g. 'Property.<bindingKey>.<Activity.DisplayName>'
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="bindingKey"></param>
        /// <returns></returns>
        public static string GetRuntimePropertyBindingKey(Activity activity, string bindingKey)
        {
            // Renaming the activity changes this key, since DisplayName is part of it.
            return $"Property.{bindingKey}.{activity.DisplayName}";
        }

        /// <summary>
        /// Returns Full Binding Key with appended identifier for the activity with subkey e.g. 'Property.<bindingKey>.<Activity.DisplayName>.<subKey>'
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="bindingKey"></param>
        /// <param name="subKey">
        /// Subkey is used for 'non-default' Child activities e.g. 'Case_Management_Get_Cases_For_Drop_Down' is a default child activity used by a 'Get_Entity_Cases_-_Paginated' parent activity in UiPath.CMMN.Activities.
        /// Another example is: 'Case_Management_Get_Cases_For_Drop_Down_Alternative' (get case by id) used by 'Resume_Case' to resume the case.
        /// In this case the same activity is used but with different display names - the subkey is used to differentiate them.
        /// </param>
        /// <returns></returns>
        public static string GetRuntimePropertyBindingKey(Activity activity, string bindingKey, string subKey)
        {
            return $"Property.{bindingKey}.{activity.DisplayName}.{subKey}";
        }
    }
}
